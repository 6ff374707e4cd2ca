using System;
using System.Linq;
using Xunit;

namespace DorneRen.Tests
{
    /// <summary>
    /// A site collection set on the ribbon: its add-in settings are loaded from its core web
    /// service, then the stored administration is restored and the whole ribbon invalidated. The
    /// load runs before the setter returns, as it does when the ribbon's portal helper or the
    /// buttonLoadTemplate portal switch sets the url.
    /// </summary>
    [Collection("Word")]
    public class SiteCollectionTests
    {
        [Fact]
        public void ANewSiteCollectionLoadsItsSettingsAndRestoresTheStoredAdministration()
        {
            using (var site = new CoreServiceSite())
            using (var word = new WordAddIn())
            {
                Guid administrationId = Guid.NewGuid();
                site.Settings["MultiAdministration"] = "Multiple";
                site.Administrations.Add(Tuple.Create(administrationId, "Noord", site.Url + "/Noord"));
                word.CommonSettings.UpdateSettingValue("SelectedAdministrationId", administrationId.ToString(), true);
                word.Start();
                word.Ribbon.LoadSettingsInThread = false;

                word.Ribbon.SiteCollectionUrl = site.Url;

                Assert.Contains(site.Requests, r => r.Item1.EndsWith("/GetSettingsForNameSpace") && r.Item2.Contains(">DorneRen.Properties<"));
                Assert.True((bool)word.Call("groupAdministration", "getVisible"));
                Assert.Equal(administrationId, word.Ribbon.SelectedAdministrationId);
                Assert.Equal("Noord", word.Call("selectedAdminValueLabel", "getLabel"));
                Assert.Equal(site.Url + "/Noord", word.Ribbon.SelectedAdministrationSubjectDossierUri);
                Assert.Equal(site.Url, word.Ribbon.SelectedPortal);
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);

                // The same url again loads nothing.
                int requests = site.Requests.Count;
                word.Ribbon.SiteCollectionUrl = site.Url;
                Assert.Equal(requests, site.Requests.Count);
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);
            }
        }

        [Fact]
        public void WithoutAdministrationFilteringTheStoredAdministrationIsNotRestored()
        {
            using (var site = new CoreServiceSite())
            using (var word = new WordAddIn())
            {
                site.Settings["MultiAdministration"] = "None";
                word.CommonSettings.UpdateSettingValue("SelectedAdministrationId", Guid.NewGuid().ToString(), true);
                word.Start();
                word.Ribbon.LoadSettingsInThread = false;

                word.Ribbon.SiteCollectionUrl = site.Url;

                Assert.Equal(Guid.Empty, word.Ribbon.SelectedAdministrationId);
                Assert.DoesNotContain(site.Requests, r => r.Item1.EndsWith("/GetAdministrationsFromCurrentUser"));
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);
            }
        }
    }
}
