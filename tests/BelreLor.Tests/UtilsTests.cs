using System;
using System.Collections.Generic;
using System.Linq;
using BelreLor;
using OfficeStandIn;
using WebServicesStandIn;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// The Utils rules that decide without a window or a server: which addresses have a site
    /// collection to look up, when the portal or administration dialog is needed, and the texts a
    /// mail is saved or mailed with.
    /// </summary>
    [Collection("settings store")]
    public class UtilsTests : IDisposable
    {
        /// <summary>
        /// Created with the test class, so ManageCommonSettings in these tests starts from an empty
        /// folder.
        /// </summary>
        private readonly SettingsStore store = new SettingsStore();

        public void Dispose()
        {
            store.Dispose();
        }

        [Fact]
        public void ALocalOrUnsavedDocumentHasNoSiteCollection()
        {
            bool unknown;

            Assert.Equal("", Utils.DetermineSiteCollectionUrl(@"C:\Users\jan\Documenten", out unknown));
            // Besides returning "", both inputs report the site collection as unknown through the
            // out flag.
            Assert.True(unknown);

            Assert.Equal("", Utils.DetermineSiteCollectionUrl("", out unknown));
            Assert.True(unknown);
        }

        [Fact]
        public void TheServerOfADocumentNamesItsSiteCollection()
        {
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort(), "/sites/leden", "/sites/leden/afdelingen"))
            {
                bool unknown;
                // The document sits under /sites/leden but not under /sites/leden/afdelingen.
                string siteCollectionUrl = Utils.DetermineSiteCollectionUrl(services.ServerUrl + "/sites/leden/Gedeelde documenten/", out unknown);

                Assert.False(unknown);
                // The longer path /sites/leden/afdelingen is not chosen, because the document is
                // not below it.
                Assert.Equal(services.ServerUrl + "/sites/leden", siteCollectionUrl);

                // Only the out flag is checked: a folder at the server root lies under no known
                // site collection.
                Utils.DetermineSiteCollectionUrl(services.ServerUrl + "/Gedeelde documenten/", out unknown);
                Assert.True(unknown);
            }
        }

        [Fact]
        public void TheServerSettingsOfTheAddInReplaceItsDefaults()
        {
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort()))
            {
                services.Store.SetSetting("BelreLor.Properties", "MaxResults", "25");
                services.Store.SetSetting("BelreLor.Properties", "AllowSpecialCharactersInSubjectMail", "True");
                // An unknown name under the add-in's section is skipped and does not stop the
                // load.
                services.Store.SetSetting("BelreLor.Properties", "NotASetting", "x");
                // A value filed under another section's name does not reach this add-in's
                // settings.
                services.Store.SetSetting("MelviRio.Properties", "DefaultDomain", "example.org");
                var settings = new BelreLor.Properties.Settings();
                bool loaded = false;

                // The values land in the settings instance passed in, which the asserts then read;
                // the callback shows the load reached its end.
                Utils.LoadAddInSettings(services.ServerUrl, false, () => loaded = true, null, settings);

                Assert.True(loaded);
                Assert.Equal(25, settings.MaxResults);
                Assert.True(settings.AllowSpecialCharactersInSubjectMail);
                // DefaultDomain keeps its default of "".
                Assert.Equal("", settings.DefaultDomain);
            }
        }

        [Fact]
        public void ASettingThatDoesNotConvertIsLoggedAndTheAddInGoesOn()
        {
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort()))
            {
                // "many" cannot convert to the integer MaxResults.
                services.Store.SetSetting("BelreLor.Properties", "MaxResults", "many");
                var settings = new BelreLor.Properties.Settings();
                bool loaded = false;

                Utils.LoadAddInSettings(services.ServerUrl, false, () => loaded = true, null, settings);

                Assert.True(loaded);
                // The failed value leaves the default of 100 in place.
                Assert.Equal(100, settings.MaxResults);
                // The error goes to the server's log with the "Utils: " prefix and the method's
                // name.
                Assert.Contains(services.Store.LoggedErrors, error => error.StartsWith("Utils: ") && error.Contains("LoadAddInSettings"));
            }
        }

        [Fact]
        public void NoAdministrationDialogWithoutFilteringOrWithAChoiceMade()
        {
            // Both callbacks throw, so any attempt to set an administration fails the test.
            Action<Guid> setId = id => throw new InvalidOperationException("set");
            Action<string> setText = text => throw new InvalidOperationException("set");

            // Filtering off: true, with no dialog shown and nothing set.
            Assert.True(Utils.OptionallyShowAdminSelection(false, Guid.Empty, setId, setText, setText, "https://portal.example.org"));
            // Filtering on but an administration already chosen: also true.
            Assert.True(Utils.OptionallyShowAdminSelection(true, Guid.NewGuid(), setId, setText, setText, "https://portal.example.org"));
        }

        [Fact]
        public void WithoutARecentPortalAndNoDialogAllowedNothingIsSet()
        {
            // Fresh store, so there is no RecentPortal to fall back on.
            var settings = new ManageCommonSettings();
            bool set = false;

            // Both flags false: the call returns false without calling either callback.
            Assert.False(Utils.OptionallyShowPortalSelection(false, false, settings, id => set = true, url => set = true));
            Assert.False(set);
        }

        [Fact]
        public void AMailIsSavedUnderItsSubjectWithoutForbiddenCharacters()
        {
            // ":", "/" and "?" go; spaces and parentheses stay; ".msg" is appended.
            Assert.Equal("RE offerte 202012 (concept).msg", Utils.GetFileName(new OutlookMailItem { Subject = "RE: offerte 2020/12 (concept)?" }));
            // "#?" loses every character, and the empty name falls back to the resource text.
            Assert.Equal(BelreLor.Properties.Resources.UnknownStr + ".msg", Utils.GetFileName(new OutlookMailItem { Subject = "#?" }));
        }

        [Fact]
        public void TheSubjectLosesForbiddenCharacters()
        {
            string subject = Utils.RemoveInvalidCharactersFromSubject("Factuur #12: {Voornaam} & co?");

            // "#", ":", "&" and "?" go while braces stay, so field names survive; removing "&"
            // keeps the spaces on both sides of it, hence "}  co".
            Assert.Equal("Factuur 12 {Voornaam}  co", subject);
        }

        [Fact]
        public void FieldsAreFoundInSubjectAndBody()
        {
            // Field names come back without braces, in order of appearance.
            Assert.Equal(new List<string> { "Voornaam", "Achternaam" }, Utils.ExtractFields("<p>Beste {Voornaam} {Achternaam},</p>"));
            // Null gives an empty list, not an exception.
            Assert.Empty(Utils.ExtractFields(null));
        }

        [Fact]
        public void SpansGoButTheirTextStays()
        {
            // Opening and closing span tags go in either case and with attributes; their content,
            // the <b> element included, stays.
            Assert.Equal("<p>Beste <b>Jan</b>, tot morgen</p>", Utils.RemoveSpanFromHTMLBody("<p>Beste <SPAN style='color:red'><b>Jan</b></SPAN>, <span>tot morgen</span></p>"));
        }

        [Fact]
        public void APartyIsShownByNameAndNumber()
        {
            // With a Number the name is followed by the number in parentheses; the Id is never
            // shown.
            Assert.Equal("Jansen (1024)", Utils.GetStringRepresentationForParty(new Dictionary<string, object> { { "Id", Guid.NewGuid() }, { "Name", "Jansen" }, { "Number", 1024 } }));
            // Without a Number only the name is shown.
            Assert.Equal("Jansen", Utils.GetStringRepresentationForParty(new Dictionary<string, object> { { "Id", Guid.NewGuid() }, { "Name", "Jansen" } }));
        }
    }
}
