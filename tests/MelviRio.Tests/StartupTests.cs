/*
 * Checks how the Outlook add-in starts: the ribbon markup it hands out and what its onLoad does
 * with settings and the ribbon handle. It also checks that the markup and the ribbon class agree
 * on callbacks, and how the explorer's selection drives the save and contact buttons. The first
 * test changes shared settings before the add-in starts, because startup reads them: the recent
 * portal in the common settings and the upgrade flag.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;
using Xunit;

namespace MelviRio.Tests
{
    /// <summary>
    /// The start as Outlook does it: the add-in, its ribbon markup and onLoad, and the explorer's
    /// selection it follows from Startup on.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void StartsWithTheRibbonLoadedAndTheLastPortalShown()
        {
            var commonSettings = new BelreLor.ManageCommonSettings();
            // The recent portal lives in settings shared beyond this session, so its value is kept
            // here and written back after the session ends.
            string recentPortal = commonSettings.GetSettingValue("RecentPortal");
            commonSettings.UpdateSettingValue("RecentPortal", "https://portal.example.org/sites/communication", true);
            // Marks an upgrade as pending, so the test can see onLoad's one-time settings upgrade
            // clear it.
            Properties.Settings.Default.OutlookUpdateOccured = true;

            using (var session = new StartedAddIn())
            {
                Assert.Equal("customUI", XDocument.Parse(session.Markup).Root.Name.LocalName);
                // onLoad upgraded the settings of an earlier version once
                Assert.False(Properties.Settings.Default.OutlookUpdateOccured);
                // a portal name longer than 25 characters is cut short
                Assert.Equal("https://portal.example.o....", session.Call("selectedPortalValueLabel", "getLabel", session.Outlook.Explorer));
                Assert.Equal("TalvoLix", session.Call("explorerGroup", "getLabel", session.Outlook.Explorer));

                // the ribbon handle onLoad got is the one the add-in invalidates
                int invalidations = session.Host.RibbonUI.Invalidations;
                // Opening a mail window makes the add-in invalidate the ribbon once, through the
                // handle onLoad received. The host's count only rises if that same handle is used.
                session.Outlook.Open(new OutlookMailItem());
                Assert.Equal(invalidations + 1, session.Host.RibbonUI.Invalidations);
            }
            commonSettings.UpdateSettingValue("RecentPortal", recentPortal, true);
        }

        [Fact]
        public void TheMarkupNamesEveryCallbackOfTheRibbonAndNoOther()
        {
            using (var session = new StartedAddIn())
            {
                XDocument markup = XDocument.Parse(session.Markup);
                // Collects, without duplicates, the values of every attribute whose name starts
                // with "get" or "on", which are the callback names.
                var named = markup.Descendants().SelectMany(e => e.Attributes())
                    .Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on"))
                    .Select(a => a.Value).Distinct().ToList();
                // Callbacks are the public instance methods of mailRibbon whose first parameter is
                // IRibbonControl or IRibbonUI.
                var callbacks = typeof(mailRibbon).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.GetParameters().Length > 0 && (m.GetParameters()[0].ParameterType == typeof(IRibbonControl) || m.GetParameters()[0].ParameterType == typeof(IRibbonUI)))
                    .Select(m => m.Name).ToList();

                // Both differences must be empty. A name in the markup without a method fails the
                // test, and so does a method that no markup names.
                Assert.Empty(named.Except(callbacks));
                Assert.Empty(callbacks.Except(named));

                var ids = markup.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
                // Control ids must be unique; any repeat makes the distinct count smaller than the
                // full count.
                Assert.Equal(ids.Count, ids.Distinct().Count());
            }
        }

        [Fact]
        public void EveryStateCallbackAnswersInTheExplorer()
        {
            // Outside a mail window there is no window state: no callback may depend on one.
            using (var session = new StartedAddIn())
            {
                // Calls every state callback that each control declares, with the explorer as the
                // context; the test passes only if none of them throws.
                foreach (XElement control in XDocument.Parse(session.Markup).Descendants().Where(e => e.Attribute("id") != null))
                {
                    foreach (string callback in new[] { "getLabel", "getSupertip", "getEnabled", "getVisible", "getImage" }.Where(c => control.Attribute(c) != null))
                    {
                        session.Call((string)control.Attribute("id"), callback, session.Outlook.Explorer);
                    }
                }

                Assert.Equal(string.Empty, session.Call("selectedViewLabel", "getLabel", session.Outlook.Explorer));
            }
        }

        [Fact]
        public void TheExplorerSelectionDecidesWhatCanBeSaved()
        {
            using (var session = new StartedAddIn())
            {
                var explorer = session.Outlook.Explorer;
                var first = new OutlookMailItem { Subject = "Offer" };
                var second = new OutlookMailItem { Subject = "Order" };

                Assert.Equal(false, session.Call("saveButtonFromAdminGroup", "getEnabled", explorer));

                // Selecting raises the explorer's selection change, which the add-in follows. That
                // enables saving and invalidates the save button.
                explorer.Select(first);
                Assert.Equal(true, session.Call("saveButtonFromAdminGroup", "getEnabled", explorer));
                Assert.Equal(true, session.Call("createContactButton", "getEnabled", explorer));
                Assert.Contains("saveButtonFromAdminGroup", session.Host.RibbonUI.InvalidatedControls);

                // one contact is registered from one mail only
                explorer.Select(first, second);
                Assert.Equal(true, session.Call("saveItemsContextMenuButton", "getEnabled", explorer));
                // Two mails can be saved together, but a contact is made from exactly one mail.
                Assert.Equal(false, session.Call("createContactButton", "getEnabled", explorer));
                Assert.False(session.AddIn.SelectionContainsNonmailitem);

                explorer.Select(first, new OutlookAppointmentItem { Subject = "Board meeting" }, new OutlookAppointmentItem());
                // Appointments in a selection are set apart. The mail list keeps only the mail,
                // while the flag and the subjects list record the others, with the one that has no
                // subject listed as "-".
                Assert.Same(first, Assert.Single(session.AddIn.SelectedExplorerMailItems));
                Assert.True(session.AddIn.SelectionContainsNonmailitem);
                Assert.Equal(new[] { "Board meeting", "-" }, session.AddIn.SelectedExplorerNonmailitemsSubjects);

                // coming back to the explorer reads its selection again
                session.AddIn.SelectedExplorerMailItems = null;
                // Activating the explorer reads its selection again and refills the list that was
                // cleared above.
                explorer.Activate();
                Assert.Same(first, Assert.Single(session.AddIn.SelectedExplorerMailItems));
            }
        }
    }
}
