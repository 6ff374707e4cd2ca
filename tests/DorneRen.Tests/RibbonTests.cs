/*
 * Starts the Word add-in in OfficeStandIn's WordAddIn host, which exposes the Word application,
 * the add-in, its ribbon and the markup Office received, and runs any ribbon callback through Call
 * with a control id and a callback attribute name. OnLoad reads Settings.Default and the common
 * settings as they are at Start, so tests that depend on them construct WordAddIn, set them, and
 * only then call Start. State tests change the ribbon's properties, Word's documents or the
 * settings and then ask the same callback again through Call. The two helpers at the end read the
 * three distribution buttons at once and attach a merge data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using Xunit;
using Settings = DorneRen.Properties.Settings;

namespace DorneRen.Tests
{
    /// <summary>
    /// The Word ribbon as Office drives it: the add-in started by the host, its markup and OnLoad,
    /// and the label, enabled, supertip and visible callbacks per control and state. OnAction is not
    /// run here: every case of it opens a WPF window (or, for buttonLoadTemplate, ends in one), and
    /// Mono, which has no WPF, cannot compile the method at all.
    /// </summary>
    [Collection("Word")]
    public class RibbonTests
    {
        // The controls Ribbon answers for, and those of them OnAction has a case for.
        private static readonly string[] Controls =
        {
            "groupPortal", "setPortalButton", "selectedPortalLabel", "selectedPortalValueLabel", "buttonLoadTemplate", "buttonSaveTemplate", "buttonRefreshProperties",
            "groupAdministration", "administrationButton", "selectedAdministrationLabel", "selectedAdminValueLabel",
            "groupDataSources", "buttonAddDistributionListDataSource", "buttonAddSelectionDataSource", "buttonAddFileDataSource",
            "groupDistribution", "buttonPerformDistribution", "buttonPerformSelectionDistribution", "buttonScheduleDistribution",
            "groupMeeting", "buttonSelectMeeting", "buttonPerformMeetingDistribution", "buttonManageMeetingDossiers",
            "groupAboutAndHelp", "buttonAbout"
        };

        /// <summary>
        /// Of the 25 ids in Controls these 14 have an OnAction case; buttonScheduleDistribution and
        /// all group and label ids have none.
        /// </summary>
        private static readonly string[] Actions =
        {
            "buttonAbout", "buttonLoadTemplate", "buttonAddDistributionListDataSource", "buttonAddFileDataSource", "buttonAddSelectionDataSource",
            "buttonPerformSelectionDistribution", "buttonPerformDistribution", "buttonRefreshProperties", "buttonSaveTemplate",
            "buttonManageMeetingDossiers", "buttonSelectMeeting", "buttonPerformMeetingDistribution", "administrationButton", "setPortalButton"
        };

        [Fact]
        public void OfficeGetsTheAddInsRibbonWhoseMarkupNamesACallbackForEveryControlItAnswers()
        {
            using (var word = new WordAddIn().Start())
            {
                // The host's Word application, Globals.ThisAddIn and the host's ribbon are the
                // very objects the add-in holds.
                Assert.Same(word.Word, word.AddIn.Application);
                Assert.Same(word.AddIn, Globals.ThisAddIn);
                Assert.Same(word.Host.Ribbon, word.AddIn.ActiveRibbon);

                XDocument markup = XDocument.Parse(word.Markup);
                Assert.Equal("OnLoad", (string)markup.Root.Attribute("onLoad"));
                // ToDictionary throws on a repeated id, so this also requires every id in the
                // markup to be unique.
                Dictionary<string, XElement> controls = markup.Descendants().Where(e => e.Attribute("id") != null).ToDictionary(e => (string)e.Attribute("id"));
                // An id missing from the markup fails here with a KeyNotFoundException from the
                // dictionary.
                Assert.All(Controls, id => Assert.Equal("GetLabel", (string)controls[id].Attribute("getLabel")));
                Assert.All(Actions, id => Assert.Equal("OnAction", (string)controls[id].Attribute("onAction")));

                // Every text the markup asks for is there (the value labels are the two without
                // one of their own before a portal or administration is known).
                foreach (XElement control in controls.Values.Where(c => c.Attribute("getLabel") != null))
                {
                    string id = (string)control.Attribute("id");
                    // Runs the label callback for this control as Office would.
                    string label = (string)word.Call(id, "getLabel");
                    // Passing the id as message names any failing control; only
                    // selectedAdminValueLabel may answer with an empty string.
                    Assert.True(id == "selectedAdminValueLabel" ? label == string.Empty : label.Length > 0, id);
                }
                foreach (XElement control in controls.Values.Where(c => c.Attribute("getSupertip") != null))
                {
                    // Every control with a supertip callback must answer with text.
                    Assert.NotEmpty((string)word.Call((string)control.Attribute("id"), "getSupertip"));
                }
            }
        }

        [Fact]
        public void OnLoadUpgradesTheSettingsOnceSetsTheCultureAndShowsTheRecentPortalCutToFit()
        {
            using (var word = new WordAddIn())
            {
                // Set before Start so OnLoad finds a pending upgrade.
                Settings.Default.WordUpdateOccured = true;
                // Saved to the common settings before Start, so OnLoad reads it as the recent
                // portal.
                word.CommonSettings.UpdateSettingValue("RecentPortal", "https://portal.example.org/sites/communication", true);

                word.Start();

                // OnLoad cleared the flag, so a later load finds no upgrade pending.
                Assert.False(Settings.Default.WordUpdateOccured);
                Assert.Equal("nl-NL", DorneRen.Properties.Resources.Culture.Name);
                // The 46-character URL is shown as its first 24 characters followed by four dots.
                Assert.Equal("https://portal.example.o....", word.Call("selectedPortalValueLabel", "getLabel"));
                // Only the portal shown is restored: no site collection is known and nothing loads.
                Assert.False(word.Ribbon.SiteCollectionUrlIsKnown);
                // Zero invalidations: restoring the label refreshed nothing on the ribbon.
                Assert.Equal(0, word.Host.RibbonUI.Invalidations);

                word.Ribbon.SelectedPortal = "https://portal.example.nl";
                // The 25-character URL is shown whole.
                Assert.Equal("https://portal.example.nl", word.Call("selectedPortalValueLabel", "getLabel"));
                word.Ribbon.SelectedPortal = null;
                // With no portal the label shows "-".
                Assert.Equal("-", word.Call("selectedPortalValueLabel", "getLabel"));
            }
        }

        [Fact]
        public void DistributionIsEnabledOnlyWithMergeDataRecordsAndTheTargetOfEachButton()
        {
            using (var word = new WordAddIn())
            {
                // Each distribution target is set while the open document has no merge data
                // source.
                word.Start(word.File("letter.txt", "Dear member,"));
                Ribbon ribbon = word.Ribbon;
                ribbon.DistributionListIds = new List<Guid> { Guid.NewGuid() };
                ribbon.SelectedSelectionId = Guid.NewGuid();
                ribbon.MeetingId = Guid.NewGuid();
                // Targets alone are not enough: with no merge data all three buttons stay
                // disabled.
                Assert.Equal(new object[] { false, false, false }, DistributionEnabled(word));

                // A header line and two records, separated by semicolons.
                AttachMergeData(word, word.File("MergeData.csv", "Name;Email", "Jan;jan@example.org", "Piet;piet@example.org"));
                // With records and every target set, all three enable.
                Assert.Equal(new object[] { true, true, true }, DistributionEnabled(word));

                ribbon.DistributionListIds = new List<Guid>();
                ribbon.SelectedSelectionId = Guid.Empty;
                ribbon.MeetingId = Guid.Empty;
                // The merge data remains, yet with all targets cleared all three disable.
                Assert.Equal(new object[] { false, false, false }, DistributionEnabled(word));
                ribbon.DistributionListIds = null;
                // A null list disables the list button without an exception.
                Assert.False((bool)word.Call("buttonPerformDistribution", "getEnabled"));
            }
        }

        [Fact]
        public void MergeDataWithoutRecordsKeepsDistributionDisabled()
        {
            using (var word = new WordAddIn())
            {
                word.Start(word.File("letter.txt", "Dear member,"));
                word.Ribbon.DistributionListIds = new List<Guid> { Guid.NewGuid() };

                // Only the header, no record: disabled even with a distribution list chosen.
                AttachMergeData(word, word.File("MergeData.csv", "Name;Email"));
                Assert.False((bool)word.Call("buttonPerformDistribution", "getEnabled"));
            }
        }

        [Fact]
        public void LoadTemplateNeedsASavedDocumentAndRefreshPropertiesOneInALibraryWithProperties()
        {
            using (var word = new WordAddIn().Start())
            {
                // With no document open both are disabled.
                Assert.False((bool)word.Call("buttonLoadTemplate", "getEnabled"));
                Assert.False((bool)word.Call("buttonRefreshProperties", "getEnabled"));

                word.Word.Documents.Open(word.File("letter.txt", "Dear member,"));
                // A saved local document enables loading a template but not refreshing properties.
                Assert.True((bool)word.Call("buttonLoadTemplate", "getEnabled"));
                Assert.False((bool)word.Call("buttonRefreshProperties", "getEnabled"));

                WordDocument inLibrary = word.Word.Documents.Open("https://portal.example.org/sites/communication/Letters/letter.docx");
                // A library URL without content type properties still leaves refreshing disabled.
                Assert.False((bool)word.Call("buttonRefreshProperties", "getEnabled"));
                inLibrary.ContentTypeProperties.Add("DocumentNumber", MsoMetaPropertyType.msoMetaPropertyTypeNumber, 42);
                // Adding a DocumentNumber content type property enables it.
                Assert.True((bool)word.Call("buttonRefreshProperties", "getEnabled"));
            }
        }

        [Fact]
        public void TheAdministrationGroupIsHiddenOnlyWhenMultiAdministrationIsNoneAndMeetingDossiersFollowTheirSetting()
        {
            using (var word = new WordAddIn().Start())
            {
                // Hidden at the default value as well as with "NONE".
                Assert.False((bool)word.Call("groupAdministration", "getVisible"));
                Settings.Default["MultiAdministration"] = "NONE";
                Assert.False((bool)word.Call("groupAdministration", "getVisible"));
                Settings.Default["MultiAdministration"] = "Multiple";
                // With "Multiple" the group shows.
                Assert.True((bool)word.Call("groupAdministration", "getVisible"));

                // Hidden until AllowMeetingDossierManagement is true.
                Assert.False((bool)word.Call("buttonManageMeetingDossiers", "getVisible"));
                Settings.Default["AllowMeetingDossierManagement"] = true;
                Assert.True((bool)word.Call("buttonManageMeetingDossiers", "getVisible"));
            }
        }

        [Fact]
        public void TheAdministrationChosenIsStoredAndShownAndAClearedOneIsShownAsADash()
        {
            using (var word = new WordAddIn().Start())
            {
                Ribbon ribbon = word.Ribbon;
                Guid administrationId = Guid.NewGuid();

                ribbon.SelectedAdministrationId = administrationId;
                ribbon.SelectedAdministrationName = "Noord";
                ribbon.SelectedAdministrationSubjectDossierUri = "https://portal.example.org/sites/communication/Noord";

                // The name set is what the label shows.
                Assert.Equal("Noord", word.Call("selectedAdminValueLabel", "getLabel"));
                // Setting the administration invalidates the value label, so Office asks for its
                // text again.
                Assert.Contains("selectedAdminValueLabel", word.Host.RibbonUI.InvalidatedControls);
                // The id is stored in the common settings as a Guid string.
                Assert.Equal(administrationId.ToString(), word.CommonSettings.GetSettingValue("SelectedAdministrationId"));

                ribbon.SelectedAdministrationId = Guid.Empty;

                // Clearing only the id turns the label into "-".
                Assert.Equal("-", word.Call("selectedAdminValueLabel", "getLabel"));
                // Clearing the id also empties the subject dossier URI.
                Assert.Equal(string.Empty, ribbon.SelectedAdministrationSubjectDossierUri);
                // The cleared id is stored as well, as Guid.Empty's string form.
                Assert.Equal(Guid.Empty.ToString(), word.CommonSettings.GetSettingValue("SelectedAdministrationId"));
            }
        }

        private static object[] DistributionEnabled(WordAddIn word)
        {
            // Boxed results in a fixed order, so they compare element by element with the object
            // arrays of booleans above.
            return new[] { "buttonPerformDistribution", "buttonPerformSelectionDistribution", "buttonPerformMeetingDistribution" }.Select(id => word.Call(id, "getEnabled")).ToArray();
        }

        // Attaches a merge data source to the active document, as the ribbon's data-source actions do.
        private static void AttachMergeData(WordAddIn word, string file)
        {
            // One Type.Missing serves every optional ref parameter after the file name.
            object m = Type.Missing;
            word.Word.ActiveDocument.MailMerge.OpenDataSource(file, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
        }
    }
}
