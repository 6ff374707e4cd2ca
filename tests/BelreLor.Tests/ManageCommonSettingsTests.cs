/*
 * Drives ManageCommonSettings through several instances over one settings file, so every assert
 * made on a fresh instance checks what reached disk rather than what one object holds in memory.
 * Each test gets an empty folder from its own SettingsStore, created along with the test class and
 * deleted in Dispose, so no test sees another's file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using BelreLor;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// The settings both add-ins share survive a restart (a new instance reads what an earlier one
    /// saved) and one window's change is not lost when another saves.
    /// </summary>
    [Collection("settings store")]
    public class ManageCommonSettingsTests : IDisposable
    {
        /// <summary>
        /// Created before any ManageCommonSettings in the test, so every instance reads and writes
        /// inside the temp folder.
        /// </summary>
        private readonly SettingsStore store = new SettingsStore();

        public void Dispose()
        {
            store.Dispose();
        }

        [Fact]
        public void AnOlderInstanceKeepsWhatAnotherSavedMeanwhile()
        {
            var ribbon = new ManageCommonSettings();
            var window = new ManageCommonSettings();
            // An empty store has no RecentPortal.
            Assert.Null(window.GetSettingValue("RecentPortal"));

            window.UpdateSettingValue("RecentPortal", "https://portal.example.org/sites/leden", true);
            // Both instances were created before either saved; this save by the older one must not
            // drop RecentPortal.
            ribbon.UpdateSettingValue("SelectedAdministrationId", "3f2504e0-4f89-11d3-9a0c-0305e82c3301", true);

            var settings = new ManageCommonSettings();
            Assert.Equal("https://portal.example.org/sites/leden", settings.GetSettingValue("RecentPortal"));
            Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", settings.GetSettingValue("SelectedAdministrationId"));
        }

        [Fact]
        public void KnownPortalsAreKeptOnceMostRecentFirst()
        {
            var settings = new ManageCommonSettings();
            // This spelling differs from the third call's only in case and trailing slash.
            settings.AddPortalSetting("https://Portal.Example.org/sites/Leden/", true);
            settings.AddPortalSetting("https://portal.example.org/sites/bestuur", true);
            settings.AddPortalSetting("https://portal.example.org/sites/leden", true);

            // The three adds leave two entries: the leden entry reads back in the third call's
            // spelling, after bestuur.
            Assert.Equal(new[] { "https://portal.example.org/sites/bestuur", "https://portal.example.org/sites/leden" }, new ManageCommonSettings().GetKnownPortals());

            settings.MakePortalSettingFirst("https://portal.example.org/sites/leden", true);
            // Each call here passes true, and the next assert reads through a new instance, so
            // both changes reached the file.
            settings.RemovePortalSetting("https://portal.example.org/sites/bestuur", true);

            Assert.Equal(new[] { "https://portal.example.org/sites/leden" }, new ManageCommonSettings().GetKnownPortals());
        }

        [Fact]
        public void ACredentialServesThePortalsOfItsSiteCollectionUntilRemoved()
        {
            new ManageCommonSettings().UpdateCredentialSetting("https://portal.example.org/sites/leden", "jan", "geheim", true);

            var settings = new ManageCommonSettings();
            // The URL asked for is a page below the stored site collection, and the credential
            // still serves it.
            NetworkCredential credential = settings.GetCredentialFromCache("https://portal.example.org/sites/leden/vergaderingen");
            Assert.Equal("jan", credential.UserName);
            Assert.Equal("geheim", credential.Password);
            // FindCredentialSetting wants the exact stored URL: the page below finds no element,
            // though GetCredentialFromCache served it.
            Assert.Null(settings.FindCredentialSetting("https://portal.example.org/sites/leden/vergaderingen", false));
            // "ledenlijst" begins with the same characters as "leden" but is another path, and
            // gets no credential.
            Assert.Null(settings.GetCredentialFromCache("https://portal.example.org/sites/ledenlijst"));
            // The password does not appear as plain text in the file; Single also requires exactly
            // one CommonSettings.xml under the folder.
            Assert.DoesNotContain("geheim", File.ReadAllText(Directory.GetFiles(store.Folder, "CommonSettings.xml", SearchOption.AllDirectories).Single()));

            XElement stored = settings.FindCredentialSetting("https://portal.example.org/sites/leden", false);
            Assert.Equal("jan", (string)stored.Attribute("UserName"));
            stored.Remove();
            // Removing the element changes only this instance's copy; SaveSettings writes the
            // change out for the next instance.
            settings.SaveSettings();

            Assert.Null(new ManageCommonSettings().GetCredentialFromCache("https://portal.example.org/sites/leden"));
        }
    }
}
