/*
 * Checks what happens when a site collection url is set on the ribbon. The web services run
 * locally on a free port, and the Word add-in keeps its shared settings in a folder of its own.
 * Each test seeds the service store with an administration-filtering setting and an administration
 * for the current user, and stores that administration's id in the shared settings. It then starts
 * Word and turns off threaded settings loading, so the url setter finishes its load before the
 * asserts run.
 */
using System;
using System.Linq;
using WebServicesStandIn;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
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
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort(), "/sites/communication"))
            using (var word = new WordAddIn())
            {
                string siteCollectionUrl = services.ServerUrl + "/sites/communication";
                Guid administrationId = Guid.NewGuid();
                services.Store.SetSetting("DorneRen.Properties", "MultiAdministration", "Multiple");
                services.Store.CurrentUser = "jan";
                services.Store.AddAdministration(new Administration { Id = administrationId, Name = "Noord", SubjectDossierUri = siteCollectionUrl + "/Noord" }, "jan");
                word.CommonSettings.UpdateSettingValue("SelectedAdministrationId", administrationId.ToString(), true);
                word.Start();
                // This is set after Start, when the ribbon exists, and before the url is set. With
                // it false the settings load runs inside the setter, so the asserts below see its
                // result without waiting.
                word.Ribbon.LoadSettingsInThread = false;

                word.Ribbon.SiteCollectionUrl = siteCollectionUrl;

                Assert.True((bool)word.Call("groupAdministration", "getVisible"));
                Assert.Equal(administrationId, word.Ribbon.SelectedAdministrationId);
                Assert.Equal("Noord", word.Call("selectedAdminValueLabel", "getLabel"));
                Assert.Equal(siteCollectionUrl + "/Noord", word.Ribbon.SelectedAdministrationSubjectDossierUri);
                Assert.Equal(siteCollectionUrl, word.Ribbon.SelectedPortal);
                // A count of exactly one shows that this url change refreshed the ribbon once.
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);

                // The same url again loads nothing.
                services.Store.SetSetting("DorneRen.Properties", "MultiAdministration", "None");
                word.Ribbon.SiteCollectionUrl = siteCollectionUrl;
                // The group stays visible although the store now says None, so the settings were
                // not read again. The count staying at 1 shows there was no refresh either.
                Assert.True((bool)word.Call("groupAdministration", "getVisible"));
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);
            }
        }

        [Fact]
        public void WithoutAdministrationFilteringTheStoredAdministrationIsNotRestored()
        {
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort(), "/sites/communication"))
            using (var word = new WordAddIn())
            {
                Guid administrationId = Guid.NewGuid();
                services.Store.SetSetting("DorneRen.Properties", "MultiAdministration", "None");
                services.Store.CurrentUser = "jan";
                services.Store.AddAdministration(new Administration { Id = administrationId, Name = "Noord" }, "jan");
                word.CommonSettings.UpdateSettingValue("SelectedAdministrationId", administrationId.ToString(), true);
                word.Start();
                word.Ribbon.LoadSettingsInThread = false;

                word.Ribbon.SiteCollectionUrl = services.ServerUrl + "/sites/communication";

                // With the setting None, the id stored in the shared settings is not applied and
                // the selection stays empty, yet the ribbon is still refreshed once.
                Assert.Equal(Guid.Empty, word.Ribbon.SelectedAdministrationId);
                Assert.Equal(1, word.Host.RibbonUI.Invalidations);
            }
        }
    }
}
