/*
 * Drives a Word ribbon through the callbacks Office calls by name. GetCustomUI supplies the markup
 * and OnLoad hands over the IRibbonUI handle. After that GetLabel, GetEnabled, GetSupertip and
 * GetVisible are asked per control id, and OnAction runs when a button is pressed. The class holds
 * the state the buttons share: the portal and site collection url, the chosen administration, and
 * the distribution lists, selection or meeting whose merge data was last attached to the active
 * document. Assigning a new non-empty SiteCollectionUrl starts a settings load; its callback
 * restores the stored administration and invalidates the whole ribbon. Most actions make sure a
 * portal and administration are known, open a dialog, attach the file it produces as mail-merge
 * source and invalidate the matching distribution button so Office asks GetEnabled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Configuration;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ShimComponentModel = System.ComponentModel;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Word;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;
using Utils = BelreLor.Utils;

namespace DorneRen
{
    /// <summary>
    /// COM visibility lets Office reach this IRibbonExtensibility implementation and call its
    /// public callbacks.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        #region Fields 

        /// <summary>
        /// Guid.Empty stands for "no administration chosen"; the distribution and save actions only
        /// pass administration filters to their windows when this differs from Guid.Empty.
        /// </summary>
        private Guid _selectedAdministrationId = Guid.Empty;

        /// <summary>
        /// Text shown by GetLabel for selectedAdminValueLabel; it starts empty and becomes "-"
        /// whenever the id is cleared through the property.
        /// </summary>
        private string _selectedAdministrationName = "";
        /// <summary>
        /// An empty value means the portal is unknown; SiteCollectionUrlIsKnown tests exactly this,
        /// and OnAction uses it as the gate before any portal-dependent dialog.
        /// </summary>
        private string _siteCollectionUrl = string.Empty;
        /// <summary>
        /// "-" is the placeholder for "no portal", and the SiteCollectionUrl setter copies its
        /// first url here only while this still holds "-".
        /// </summary>
        private string _selectedPortal = "-";

        /// <summary>
        /// Set only in OnLoad, so the property setters and OnAction branches that call
        /// InvalidateControl on it need OnLoad to have run first; only the LoadAddInSettings
        /// callback checks it for null.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// Persistent settings store shared by the setters and OnLoad; it holds the RecentPortal
        /// and SelectedAdministrationId values that survive between sessions.
        /// </summary>
        BelreLor.ManageCommonSettings manageCommonSettings;
        #endregion Fields 



        #region Constructors 

        /// <summary>
        /// Settings loads start out threaded, and the settings store is created here because
        /// SelectedAdministrationId, OnLoad and InitializeAdminUI read or write it before any
        /// button is pressed. Exceptions no action catches are shown in a message box; the
        /// handler is hooked once, here.
        /// </summary>
        public Ribbon()
        {
            LoadSettingsInThread = true;
            manageCommonSettings = new BelreLor.ManageCommonSettings();
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                System.Windows.Forms.MessageBox.Show("Unhandled exception: " + e.ExceptionObject);
            };
        }

        #endregion Constructors 



        #region Properties 

        /// <summary>
        /// The id of the administration chosen in the administration
        /// selection dialog. This id will be used to populate
        /// the various popup dialogs that will help the user
        /// to select the desired data source.
        /// </summary>
        public Guid SelectedAdministrationId
        {
            get { return _selectedAdministrationId; }
            set
            {
                // Every assignment is persisted, a cleared id included, so InitializeAdminUI
                // restores the latest choice when settings are next loaded.
                this._selectedAdministrationId = value;

                manageCommonSettings.UpdateSettingValue("SelectedAdministrationId", value.ToString(), true);

                // Only clearing resets the name (to "-", which also refreshes the label) and the
                // dossier uri; for a real id the caller must set name and uri itself, as the
                // administrationButton case does right after.
                if (Guid.Equals(_selectedAdministrationId, Guid.Empty))
                {
                    this.SelectedAdministrationName = "-";
                    this.SelectedAdministrationSubjectDossierUri = string.Empty;
                }
            }
        }

        public string SelectedAdministrationName
        {
            get { return _selectedAdministrationName; }
            set
            {
                _selectedAdministrationName = value;
                // Invalidating makes Office call GetLabel for selectedAdminValueLabel again, which
                // returns this field, so the label follows every assignment.
                ribbon.InvalidateControl("selectedAdminValueLabel");
            }
        }

        /// <summary>
        /// De subjectslag van de selected administration
        /// </summary>
        public string SelectedAdministrationSubjectDossierUri { get; set; }

        public string SiteCollectionUrl
        {
            get
            {
                return _siteCollectionUrl;
            }
            set
            {
                // Reassigning the same url does nothing, so repeated portal callbacks with an
                // unchanged value do not reload settings.
                if (_siteCollectionUrl != value)
                {
                    _siteCollectionUrl = value;
                    BelreLor.PerformanceLogging.LogMessage("start Word Ribbon SiteCollectionUrl changed LoadAddInSettings");

                    // A non-empty new url triggers LoadAddInSettings, whose threading depends on
                    // LoadSettingsInThread at this moment; clearing the url only updates the
                    // field.
                    if (!string.IsNullOrEmpty(_siteCollectionUrl))
                    {
                        LoadAddInSettings();
                    }
                    if (_selectedPortal == "-")
                        _selectedPortal = value;
                }
            }

        }

        /// <summary>
        /// Laden in een thread, of single threaded. Structureren van koden kan overzichtelijker bij single thread, (terwijl het wachten op laden wordt getoond)
        /// </summary>
        public bool LoadSettingsInThread { get; set; }
	    /// <summary>
	    /// Checked before and again after the portal selection dialog in OnAction, because that
	    /// dialog sets SiteCollectionUrl through a callback.
	    /// </summary>
	    public bool SiteCollectionUrlIsKnown
	    {
	        get
	        {
	            return !string.IsNullOrEmpty(this.SiteCollectionUrl);
	        }
	    }

	    /// <summary>
        /// The url to the portal that is selected by the user,
        /// or "-" if no portal is selected yet.
        /// </summary>
        public string SelectedPortal
        {
            get
            {
                return _selectedPortal;
            }
            set
            {
                // Null and empty both become "-", so the getter never returns null or empty text,
                // which GetLabel relies on when it reads Length.
                if (string.IsNullOrEmpty(value))
                    _selectedPortal = "-";
                else
                    _selectedPortal = value;
            }
        }

        /// <summary>
        /// The ids of the distributionlists the user has
        /// selected in the distributionlist
        /// </summary>
        public List<Guid> DistributionListIds { get; set; }

        /// <summary>
        /// The id of the selection the user has
        /// selected in the selection selection
        /// </summary>
        public Guid SelectedSelectionId { get; set; }

        /// <summary>
        /// If the document is distributed explicity to a communication channel,
        /// and not just to members. With Explicite distribution, no other channel
        /// for the member should used.
        /// </summary>
        public bool IsExplicitCommunicationChannel { get; set; }

        /// <summary>
        /// Guid.Empty until buttonSelectMeeting succeeds; GetEnabled keeps
        /// buttonPerformMeetingDistribution disabled while it is empty.
        /// </summary>
        public Guid MeetingId { get; set; }

        /// <summary>
        /// Taken from the meeting dialog together with MeetingId and handed unchanged to the
        /// meeting distribution window.
        /// </summary>
        public MeetingMailType MeetingMailType { get; set; }

        /// <summary>
        /// Mail invites to participants that don't have emailaddress
        /// </summary>
        public bool MailOnlyParticipantsWithoutEmail { get; set; }

        /// <summary>
        /// Set only from the distribution list dialog.
        /// </summary>
        public bool OverruleFilterDenyDuplicateMemberMailing { get; set; }

        /// <summary>
        /// Path of the file last attached by the distribution list, selection, file or meeting
        /// action; the distribution windows receive it as their source location.
        /// </summary>
        public string DataSourceLocation { get; set; }

        /// <summary>
        /// True indicates that the option for administration filtering is not None. 
        /// </summary>
        bool AdministrationFiltering
        {
            // The comparison ignores case, so "None" or "NONE" switch filtering off and any other
            // value turns it on; it decides both the administration group's visibility and whether
            // administration selection is offered.
            get { return Properties.Settings.Default.MultiAdministration.ToLower() != "none"; }
        }
        #endregion Properties 



        #region Methods 




        // Public Methods 
        public string GetCustomUI(string ribbonID)
        {
            // The same markup resource is returned whatever ribbonID Office passes.
            BelreLor.PerformanceLogging.LogMessage("Word Ribbon GetCustomUI");
                return Properties.Resources.Ribbon;
        }

        /// <summary>
        /// Runs once when Office loads the ribbon, before any label or enabled-state callback, so
        /// the culture and handle set here are in place for them.
        /// </summary>
        public void OnLoad(IRibbonUI ribbonUI)
        {
            BelreLor.PerformanceLogging.StartStopwatch();
            BelreLor.PerformanceLogging.LogMessage("start Word Ribbon ribbonUI");

            // Settings are upgraded first, so the UsedCulture and RecentPortal values read below
            // come from the migrated settings.
            CheckWordUpdate();

            // Setting the resource culture before Office asks GetLabel and GetSupertip makes every
            // label come from the configured language.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            this.ribbon = ribbonUI;

            // Only the displayed portal is restored here; SiteCollectionUrl stays empty, so no
            // settings load starts until an action or the portal dialog sets it.
            string portal = manageCommonSettings.GetSettingValue("RecentPortal");
            if (!string.IsNullOrEmpty(portal))
                this.SelectedPortal = portal;

            BelreLor.PerformanceLogging.LogMessage("eind Word Ribbon ribbonUI");
            BelreLor.PerformanceLogging.AppendToLogFileAndReset();
        }

        /// <summary>
        /// A chain of exact, case-sensitive id comparisons; ids not listed get an empty string.
        /// </summary>
        public string GetLabel(IRibbonControl control)
        {
            if (control.Id == "buttonLoadTemplate") return Properties.Resources.buttonLoadTemplate_Label;
            if (control.Id == "buttonAbout") return Properties.Resources.buttonAbout_Label;
            if (control.Id == "buttonAddDistributionListDataSource") return Properties.Resources.buttonAddDistributionListDataSource_Label;
            if (control.Id == "buttonAddFileDataSource") return Properties.Resources.buttonAddFileDataSource_Label;
            if (control.Id == "buttonAddSelectionDataSource") return Properties.Resources.buttonAddSelectionDataSource_Label;
            // The three distribution buttons share one label, so they look alike and differ only
            // in which target GetEnabled requires.
            if (control.Id == "buttonPerformSelectionDistribution" ||
                control.Id == "buttonPerformDistribution" ||
                control.Id == "buttonPerformMeetingDistribution")  return Properties.Resources.buttonPerformDistribution_Label;
            if (control.Id == "buttonRefreshProperties") return Properties.Resources.buttonRefreshProperties_Label;
            if (control.Id == "buttonSaveTemplate") return Properties.Resources.buttonSaveTemplate_Label;
            if (control.Id == "buttonManageMeetingDossiers") return Properties.Resources.buttonManageMeetingDossiers_Label;
            if (control.Id == "buttonScheduleDistribution") return Properties.Resources.buttonScheduleDistribution_Label;
            if (control.Id == "buttonSelectMeeting") return Properties.Resources.buttonSelectMeeting_Label;
            if (control.Id == "groupAboutAndHelp") return Properties.Resources.groupAboutAndHelp_Label;
            if (control.Id == "groupDataSources") return Properties.Resources.groupDataSources_Label;
            if (control.Id == "groupDistribution") return Properties.Resources.groupDistribution_Label;
            if (control.Id == "groupPortal") return Properties.Resources.groupPortal_Label;
            if (control.Id == "setPortalButton") return Properties.Resources.setPortalButton_Label;
            if (control.Id == "selectedPortalLabel") return Properties.Resources.selectedPortalLabel_Label;
            if (control.Id == "selectedPortalValueLabel")
            {
                string portal = this.SelectedPortal;
                // Long portals are cut to 24 characters plus "....": a 30-character url shows as
                // 28 characters, while one of exactly 25 is shown in full.
                if (portal.Length > 25)
                    portal = portal.Substring(0, 24) + "....";

                if (string.IsNullOrEmpty(portal))
                    return "-";
                else
                    return portal;
            }
            if (control.Id == "groupMeeting") return Properties.Resources.groupMeeting_Label;
            if (control.Id == "groupAdministration") return Properties.Resources.groupAdministration_Label;
            if (control.Id == "administrationButton") return Properties.Resources.administrationButton_Label;
            if (control.Id == "selectedAdministrationLabel") return Properties.Resources.selectedAdministrationLabel_Label;
            // Shows the field as it is: empty before any choice, "-" after a clear, otherwise the
            // chosen name.
            if (control.Id == "selectedAdminValueLabel") return this.SelectedAdministrationName;
            return string.Empty;
        }

        /// <summary>
        /// Reads the active document on every call, so the answers follow the merge data currently
        /// attached; OnAction invalidates the distribution buttons after a new choice so these
        /// checks are repeated.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            if (control.Id == "buttonPerformSelectionDistribution")
            {
                // buttonPerformSelectionDistribution is enabled when:
                // We already have a selection to distribute to, including a selectionset to distribute from, or
                // We already have a distributionlist to distribute to, including a selectionset to distribute from

                // Set datasource to a selectionset or a distributionlist
                MailMergeDataSource dataSource = Globals.ThisAddIn.Application.ActiveDocument.MailMerge.DataSource;
                // A document with no merge data source, or one whose record count is zero or
                // below, cannot be distributed whatever target has been chosen.
                if (dataSource.Type == WdMailMergeDataSource.wdNoMergeInfo || dataSource.RecordCount <= 0) return false;
                // The selection target only exists after buttonAddSelectionDataSource succeeded.
                if (this.SelectedSelectionId == Guid.Empty) return false;
                return true;
            }
            // Applying a template needs a saved document, because the case in OnAction works from
            // the document path.
            if (control.Id == "buttonLoadTemplate") return (string.IsNullOrEmpty(Globals.ThisAddIn.Application.ActiveDocument.Path) == false);
            if (control.Id == "buttonPerformDistribution")
            {
                // buttonPerformDistribution is enabled when:
                // We already have a list to distribute to, including a selectionset to distribute from, or
                // We already have a distributionlist to distribute to, including a selectionset to distribute from

                // Set datasource to a selectionset or a distributionlist
                MailMergeDataSource dataSource = Globals.ThisAddIn.Application.ActiveDocument.MailMerge.DataSource;
                if (dataSource.Type == WdMailMergeDataSource.wdNoMergeInfo || dataSource.RecordCount <= 0) return false;
                // A null list (nothing chosen yet) and an empty list both keep list distribution
                // disabled.
                if (this.DistributionListIds == null || this.DistributionListIds.Count <= 0) return false;
                return true;
            }
            if (control.Id == "buttonPerformMeetingDistribution")
            {
                // buttonPerformMeetingDistribution is enabled when:
                // We already have a meetinglist to distribute to, including a selectionset to distribute from, or
                // We already have a distributionlist to distribute to, including a selectionset to distribute from

                // Set datasource to a selectionset or a meeting
                MailMergeDataSource dataSource = Globals.ThisAddIn.Application.ActiveDocument.MailMerge.DataSource;
                if (dataSource.Type == WdMailMergeDataSource.wdNoMergeInfo || dataSource.RecordCount <= 0) return false;
                // Meeting distribution also needs a meeting picked through buttonSelectMeeting.
                if (this.MeetingId == Guid.Empty) return false;
                return true;
            }
            if (control.Id == "buttonAddSelectionDataSource")
                return true;
            if (control.Id == "buttonAddDistributionListDataSource")
                return true;
            if (control.Id == "buttonAddFileDataSource")
                return true;
            if (control.Id == "buttonSelectMeeting")
                return true;
            if (control.Id == "buttonRefreshProperties")
            {
                // buttonRefreshProperties is enabled when:
                // The document has already been saved to the library
                if (string.IsNullOrEmpty(Globals.ThisAddIn.Application.ActiveDocument.Path)) return false;
                if (Globals.ThisAddIn.Application.ActiveDocument.Path.StartsWith("http://") == false && Globals.ThisAddIn.Application.ActiveDocument.Path.StartsWith("https://") == false) return false;
                // The document must also carry at least one content type property to refresh.
                if (Globals.ThisAddIn.Application.ActiveDocument.ContentTypeProperties.Count <= 0) return false;
                return true;
            }
            if (control.Id == "administrationButton")
            {
                return true;
            }

            // Every control not handled above, including the explicit cases for the data source
            // buttons, is always enabled.
            return true;
        }

        /// <summary>
        /// Same lookup pattern as GetLabel; ids without a supertip get an empty string.
        /// </summary>
        public string GetSupertip(IRibbonControl control)
        {
            if (control.Id == "buttonAbout") return Properties.Resources.buttonAbout_Supertip;
            if (control.Id == "buttonAddDistributionListDataSource") return Properties.Resources.buttonAddDistributionListDataSource_Supertip;
            if (control.Id == "buttonAddFileDataSource") return Properties.Resources.buttonAddFileDataSource_SuperTip;
            if (control.Id == "buttonAddSelectionDataSource") return Properties.Resources.buttonAddSelectionDataSource_SuperTip;
            if (control.Id == "buttonPerformSelectionDistribution" ||
                control.Id == "buttonPerformDistribution" ||
                control.Id == "buttonPerformMeetingDistribution") return Properties.Resources.buttonPerformDistribution_Supertip;
            if (control.Id == "buttonRefreshProperties") return Properties.Resources.buttonRefreshProperties_Supertip;
            if (control.Id == "buttonLoadTemplate") return Properties.Resources.buttonLoadTemplate_Supertip;
            if (control.Id == "buttonSaveTemplate") return Properties.Resources.buttonSaveTemplate_Supertip;
            if (control.Id == "buttonManageMeetingDossiers") return Properties.Resources.buttonManageMeetingDossiers_Supertip;
            if (control.Id == "buttonScheduleDistribution") return Properties.Resources.buttonScheduleDistribution_Supertip;
            if (control.Id == "buttonSelectMeeting") return Properties.Resources.buttonSelectMeeting_Supertip;
            if (control.Id == "administrationButton") return Properties.Resources.administrationButton_Supertip;
            if (control.Id == "setPortalButton") return Properties.Resources.setPortalButton_Supertip;
            return string.Empty;
        }

        public bool GetVisible(IRibbonControl control)
        {
            // The dossier management button appears only when the AllowMeetingDossierManagement
            // setting is on.
            if (control.Id == "buttonManageMeetingDossiers")
                return Properties.Settings.Default.AllowMeetingDossierManagement;
            // The administration group is hidden exactly when MultiAdministration is "none" in any
            // casing.
            if (control.Id == "groupAdministration")
                return this.AdministrationFiltering;
            return true;
        }

        /// <summary>
        /// The operation that is called when a button is pressed
        /// </summary>
        /// <param name="control">The control that is responsible for calling the operation</param>
        public void OnAction(IRibbonControl control)
        {
            // Every action runs inside this try, so any exception from a dialog, Word interop or a
            // settings load is shown in a message box instead of reaching Office.
            try
            {
                // Missing.Value fills the optional COM parameters of OpenDataSource that are not
                // given.
                object missing = System.Reflection.Missing.Value;
                // Passed as the ConfirmConversions, ReadOnly and LinkToSource arguments of
                // OpenDataSource.
                object readOnly = true;
                // Passed as the AddToRecentFiles argument, so attached merge files stay out of
                // Word's recent list.
                object visible = false;

                Microsoft.Office.Interop.Word.Document activeDocument = Globals.ThisAddIn.Application.ActiveDocument;

                // start nieuwe implementatie Portal selection
                switch (control.Id)
                {
                    // The about dialog gets the changelog resource and the current portal and is
                    // shown modally.
                    case "buttonAbout":
                        BelreLor.AboutWindow aboutWindow = new BelreLor.AboutWindow();
                        aboutWindow.ChangelogXml = Properties.Resources.Changelog;
                        aboutWindow.SelectedPortal = this.SelectedPortal;
                        aboutWindow.ShowDialog();
                        break;
                    // A document that was never saved has no path, so nothing is applied.
                    case "buttonLoadTemplate":
                        if (string.IsNullOrEmpty(activeDocument.Path))
                            break;
                        // The whole path is compared with the current url, ignoring case; when
                        // they differ, the site collection of the document is worked out and
                        // compared instead.
                        if (!activeDocument.Path.ToLower().Equals(Globals.ThisAddIn.ActiveRibbon.SiteCollectionUrl.ToLower()))
                        {
                            // Set through out when no site collection can be found for the path;
                            // in that case the current portal is kept.
                            bool siteCollectionUrlIsUnknown = false;
                            var documentSiteCollectionUrl = BelreLor.Utils.DetermineSiteCollectionUrl(activeDocument.Path, out siteCollectionUrlIsUnknown);
                            if (!siteCollectionUrlIsUnknown && !documentSiteCollectionUrl.ToLower().Equals(Globals.ThisAddIn.ActiveRibbon.SiteCollectionUrl.ToLower()))
                            {
                                BelreLor.PerformanceLogging.LogMessage("Ribbon Sjabloon toepassen: start Laad de server settings");
                                // Threaded loading is switched off around the url change below, so
                                // the settings load started by the SiteCollectionUrl setter runs
                                // with threading off; it is switched back on afterwards.
                                this.LoadSettingsInThread = false;
                                BelreLor.ManageCommonSettings manageCommonSettings = new BelreLor.ManageCommonSettings();
                                // Stored as RecentPortal so OnLoad shows this portal in the next
                                // session; a local settings store is used here, not the field.
                                manageCommonSettings.UpdateSettingValue("RecentPortal", documentSiteCollectionUrl, true);
                                this.SiteCollectionUrl = documentSiteCollectionUrl;
                                this.SelectedPortal = documentSiteCollectionUrl;
                                // Clearing the id persists the cleared value and sets the name to
                                // "-"; the next line then replaces "-" with an empty name.
                                this.SelectedAdministrationId = Guid.Empty;
                                this.SelectedAdministrationName = string.Empty;
                                this.SelectedAdministrationSubjectDossierUri = string.Empty;
                                this.LoadSettingsInThread = true;
                                BelreLor.PerformanceLogging.LogMessage("Ribbon Sjabloon toepassen: eind Laad de server settings");
                                // Both labels are refreshed so the ribbon shows the new portal and
                                // the cleared administration.
                                this.ribbon.InvalidateControl("selectedAdminValueLabel");
                                this.ribbon.InvalidateControl("selectedPortalValueLabel");
                            }
                        }
                        // Runs for every saved document, after any portal switch above, so the
                        // template settings are applied against the portal the document belongs
                        // to.
                        Globals.ThisAddIn.ApplyTemplateSettings(activeDocument, activeDocument.Path);
                        break;
                    case "buttonAddDistributionListDataSource":
                        {
                            // Shared gate for portal-dependent actions: with no url known the
                            // portal selection is offered, and because it sets SiteCollectionUrl
                            // through a callback, the url is tested again afterwards.
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            // The action continues only when a portal is now known and
                            // administration selection returns true; otherwise nothing happens.
                            if (SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.SelectDistributionListWindow selectDistlistWindow = new BelreLor.SelectDistributionListWindow();
                                selectDistlistWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                selectDistlistWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                selectDistlistWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                bool? success = selectDistlistWindow.ShowDialog();
                                if (success == true)
                                {
                                    // The query reads every row of the worksheet named MergeData
                                    // in the file the dialog produced.
                                    object query = "select * from [MergeData$]";
                                    string sourceFile = selectDistlistWindow.DataSourceLocation;
                                    if (System.IO.File.Exists(sourceFile) == false)
                                    {
                                        BelreLor.ExceptionWindow exceptionWindow = new BelreLor.ExceptionWindow(DorneRen.Properties.Resources.FileDoesNotExist);
                                        exceptionWindow.ShowDialog();
                                        break;
                                    }
                                    this.DataSourceLocation = sourceFile;
                                    // Attaching the data source replaces any merge source already
                                    // on the active document.
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.OpenDataSource(selectDistlistWindow.DataSourceLocation, ref missing, ref readOnly, ref readOnly, ref readOnly, ref visible, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref query, ref missing, ref missing, ref missing);
                                    // Zero turns field code display off, so the document shows
                                    // merged values instead of field codes.
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.ViewMailMergeFieldCodes = 0;

                                    // Do we already have a selected distribution list? Only keep the last, newly selected one
                                    this.DistributionListIds = selectDistlistWindow.SelectedDistributionLists.Select(d => d.Id).ToList();
                                    this.SelectedSelectionId = this.MeetingId = Guid.Empty;
                                    // The list ids are now set and the other targets cleared, so Office
                                    // asks GetEnabled again and only list distribution can become enabled.
                                    ribbon.Invalidate();
                                    this.IsExplicitCommunicationChannel = selectDistlistWindow.IsExplicitCommunicationChannel;
                                    this.OverruleFilterDenyDuplicateMemberMailing = selectDistlistWindow.OverruleFilterDenyDuplicateMemberMailing;
                                }
                            }
                        }
                         break;
                    // Unlike the other data sources, a plain file needs no portal or
                    // administration and clears every target id.
                    case "buttonAddFileDataSource":
                        {
                            BelreLor.SelectFileWindow selectFileWindow = new BelreLor.SelectFileWindow();
                            bool? success = selectFileWindow.ShowDialog();
                            if (success == true)
                            {
                                string sourceFilePath = selectFileWindow.FilePath;
                                if (System.IO.File.Exists(sourceFilePath) == false)
                                {
                                    BelreLor.ExceptionWindow exceptionWindow = new BelreLor.ExceptionWindow(DorneRen.Properties.Resources.FileDoesNotExist);
                                    exceptionWindow.ShowDialog();
                                    break;
                                }

                                this.DataSourceLocation = sourceFilePath;
                                try
                                {
                                    // No query is passed here, so the file is opened with Word's
                                    // default handling; a failure opens an error window here
                                    // instead of reaching the outer catch.
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.OpenDataSource(sourceFilePath, ref missing, ref readOnly, ref readOnly, ref readOnly, ref visible, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.ViewMailMergeFieldCodes = 0;                                    
                                }
                                catch (Exception ex)
                                {
                                    BelreLor.ExceptionWindow exceptionWindow = new BelreLor.ExceptionWindow(DorneRen.Properties.Resources.IncorrectDatasource, ex);
                                    exceptionWindow.ShowDialog();
                                }
                                // File data is always marked as explicit communication channel
                                // distribution.
                                this.IsExplicitCommunicationChannel = true;
                                this.DistributionListIds = null;
                                this.SelectedSelectionId = this.MeetingId = Guid.Empty;
                                ribbon.Invalidate();
                            }
                        }
                        break;
                    case "buttonAddSelectionDataSource":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.SelectSelectionWindow selectSelectionWindow = new BelreLor.SelectSelectionWindow();
                                selectSelectionWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                selectSelectionWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                selectSelectionWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                // The selection dialog is told not to offer selection set
                                // selection.
                                selectSelectionWindow.ShowSelectionSetSelection = false;
                                bool? success = selectSelectionWindow.ShowDialog();
                                if (success == true)
                                {
                                    object query = "select * from [MergeData$]";
                                    string sourceFile = selectSelectionWindow.DataSourceLocation;
                                    if (System.IO.File.Exists(sourceFile) == false)
                                    {
                                        BelreLor.ExceptionWindow exceptionWindow = new BelreLor.ExceptionWindow(DorneRen.Properties.Resources.FileDoesNotExist);
                                        exceptionWindow.ShowDialog();
                                        break;
                                    }
                                    this.DataSourceLocation = sourceFile;
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.OpenDataSource(this.DataSourceLocation, ref missing, ref readOnly, ref readOnly, ref readOnly, ref visible, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref query, ref missing, ref missing, ref missing);
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.ViewMailMergeFieldCodes = 0;



                                    // Storing the id and then invalidating enables selection
                                    // distribution once the merge data has records.
                                    this.SelectedSelectionId = selectSelectionWindow.SelectedSelectionId;
                                    this.DistributionListIds = null;
                                    this.MeetingId = Guid.Empty;
                                    ribbon.Invalidate();
                                    this.IsExplicitCommunicationChannel = true;
                                }
                            }
                        }
                         break;

                    // The three distribution cases follow the same shape and differ only in the
                    // target they pass: a selection id, distribution list ids or a meeting.
                    case "buttonPerformSelectionDistribution":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (Globals.ThisAddIn.ActiveRibbon.SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.PerformDistributionWindow distributionWindow = new BelreLor.PerformDistributionWindow(Globals.ThisAddIn.Application.ActiveDocument);
                                // With no administration chosen, the window receives none of the
                                // three administration values.
                                if (!Guid.Equals(this.SelectedAdministrationId, Guid.Empty))
                                {
                                    distributionWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                    distributionWindow.AdministrationSubjectDossierUri = this.SelectedAdministrationSubjectDossierUri;
                                    distributionWindow.AdministrationNameToFilter = this.SelectedAdministrationName;
                                }
                                distributionWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                // The target chosen earlier through buttonAddSelectionDataSource.
                                distributionWindow.SelectedSelectionId = this.SelectedSelectionId;
                                distributionWindow.DataSourceLocation = this.DataSourceLocation;
                                distributionWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                distributionWindow.ShowDialog();
                            }
                        }
                        break;
                    case "buttonPerformDistribution":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (Globals.ThisAddIn.ActiveRibbon.SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.PerformDistributionWindow distributionWindow = new BelreLor.PerformDistributionWindow(Globals.ThisAddIn.Application.ActiveDocument);
                                if (!Guid.Equals(this.SelectedAdministrationId, Guid.Empty))
                                {
                                    distributionWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                    distributionWindow.AdministrationSubjectDossierUri = this.SelectedAdministrationSubjectDossierUri;
                                    distributionWindow.AdministrationNameToFilter = this.SelectedAdministrationName;
                                }
                                distributionWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                // The window receives the same list instance this ribbon holds,
                                // not a copy.
                                distributionWindow.DistributionListIds = this.DistributionListIds;
                                distributionWindow.DataSourceLocation = this.DataSourceLocation;
                                distributionWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                distributionWindow.ShowDialog();
                            }
                        }
                        break;
                    case "buttonRefreshProperties":
                        // A null document makes this case do nothing.
                        if (activeDocument == null) break;
                        BelreLor.SelectDocumentPropertiesWindow propertiesWindow = new BelreLor.SelectDocumentPropertiesWindow();
                        propertiesWindow.Document = Globals.ThisAddIn.Application.ActiveDocument;
                        propertiesWindow.ShowDialog();
                        break;
                    case "buttonSaveTemplate":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (Globals.ThisAddIn.ActiveRibbon.SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.SaveWindow saveWindow = new BelreLor.SaveWindow(Globals.ThisAddIn.Application.ActiveDocument);
                                if (!Guid.Equals(this.SelectedAdministrationId, Guid.Empty))
                                {
                                    saveWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                    saveWindow.AdministrationSubjectDossierUri = this.SelectedAdministrationSubjectDossierUri;
                                    saveWindow.AdministrationNameToFilter = this.SelectedAdministrationName;
                                }
                                saveWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                saveWindow.SelectedPortal = this.SelectedPortal;
                                // The save window opens in its SaveWordDocument mode and also
                                // receives the displayed portal.
                                saveWindow.WindowNavigationAction = BelreLor.SaveWindow.NavigationAction.SaveWordDocument;
                                saveWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                saveWindow.ShowDialog();
                            }
                        }
                        break;
                    // Dossier management needs a portal but skips administration selection, so it
                    // may receive Guid.Empty as filter.
                    case "buttonManageMeetingDossiers":
                        if (!SiteCollectionUrlIsKnown)
                        {
                            this.OptionallyShowPortalSelectionAndSetProperties(true);
                        }
                        if (SiteCollectionUrlIsKnown == true)
                        {
                            BelreLor.ManageMeetingDossiersWindow meetingManagementWindow = new BelreLor.ManageMeetingDossiersWindow();
                            meetingManagementWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                            meetingManagementWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                            meetingManagementWindow.ShowDialog();
                        }
                        break;
                    case "buttonSelectMeeting":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.SelectMeetingWindow selectionWindow = new BelreLor.SelectMeetingWindow();
                                selectionWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                selectionWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                selectionWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                bool? success = selectionWindow.ShowDialog();
                                if (success == true)
                                {
                                    object query = "select * from [MergeData$]";
                                    // The meeting's merge file is attached with the same MergeData
                                    // query and kept in DataSourceLocation for meeting distribution.
                                    this.DataSourceLocation = selectionWindow.FileLocation;
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.OpenDataSource(selectionWindow.FileLocation, ref missing, ref readOnly, ref readOnly, ref readOnly, ref visible, ref missing, ref missing,ref missing, ref missing, ref missing, ref missing, ref query, ref missing, ref missing, ref missing);
                                    Globals.ThisAddIn.Application.ActiveDocument.MailMerge.ViewMailMergeFieldCodes = 0;
                                    // Meeting id, mail type and the participant flag are stored
                                    // for meeting distribution; invalidating afterwards lets
                                    // GetEnabled enable that button.
                                    this.MeetingId = selectionWindow.SelectedMeetingId;
                                    this.MeetingMailType = selectionWindow.SelectedMeetingMailType;
                                    this.MailOnlyParticipantsWithoutEmail = selectionWindow.MailOnlyParticipantsWithoutEmail;
                                    this.DistributionListIds = null;
                                    this.SelectedSelectionId = Guid.Empty;
                                    ribbon.Invalidate();
                                }
                            }
                        }
                       break;
                    case "buttonPerformMeetingDistribution":
                        {
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (SiteCollectionUrlIsKnown == true && this.OptionallyShowAdminSelectionAndSetProperties())
                            {
                                BelreLor.PerformDistributionWindow distributionWindow = new BelreLor.PerformDistributionWindow(Globals.ThisAddIn.Application.ActiveDocument);
                                if (!Guid.Equals(this.SelectedAdministrationId, Guid.Empty))
                                {
                                    distributionWindow.AdministrationIdToFilter = this.SelectedAdministrationId;
                                    distributionWindow.AdministrationSubjectDossierUri = this.SelectedAdministrationSubjectDossierUri;
                                    distributionWindow.AdministrationNameToFilter = this.SelectedAdministrationName;
                                }
                                distributionWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                distributionWindow.DataSourceLocation = this.DataSourceLocation;
                                distributionWindow.MultiAdministration = Properties.Settings.Default.MultiAdministration;
                                // Meeting id and mail type are the values buttonSelectMeeting
                                // stored last.
                                distributionWindow.MeetingId = this.MeetingId;
                                distributionWindow.MeetingMailType = this.MeetingMailType;
                                distributionWindow.ShowDialog();
                            }
                        }
                         break;
                   case "administrationButton":
                        {
                            // With filtering set to "none" the button does nothing, matching
                            // GetVisible, which hides its group.
                            if (!this.AdministrationFiltering) break; // No rights for multi-administration
                            if (!SiteCollectionUrlIsKnown)
                            {
                                this.OptionallyShowPortalSelectionAndSetProperties(true);
                            }
                            if (SiteCollectionUrlIsKnown == true)
                            {
                                BelreLor.AdministrationWindow administrationWindow = new BelreLor.AdministrationWindow();
                                administrationWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                                bool? success = administrationWindow.ShowDialog();
                                if (success == true)
                                {
                                    // The id goes first because its setter persists it and resets
                                    // name and uri when empty; the two lines after it then set the
                                    // values from the dialog.
                                    this.SelectedAdministrationId = administrationWindow.SelectedAdministrationId;
                                    this.SelectedAdministrationName = administrationWindow.SelectedAdministrationName;
                                    this.SelectedAdministrationSubjectDossierUri = administrationWindow.SelectedAdministrationSubjectDossierUri;
                                }
                            }
                        }
                        break;
                   case "setPortalButton":
                        {
                            BelreLor.SelectPortalWindow portalMngmntWindow = new BelreLor.SelectPortalWindow();
                            portalMngmntWindow.ShowDialog();
                            // Nothing changes when the dialog reports no change.
                            if(portalMngmntWindow.PortalSelectionChanged)
                            {
                                // The administration belongs to the previous portal, so it is
                                // cleared (and the cleared id persisted) before the new portal is
                                // set.
                                this.SelectedAdministrationId = Guid.Empty;
                                this.SelectedPortal = portalMngmntWindow.SelectedPortal;
                                // Runs the portal selection helper right after the choice, without
                                // offering the portal dialog again; its callback sets
                                // SiteCollectionUrl, which starts the settings load for the new
                                // portal.
                                this.OptionallyShowPortalSelectionAndSetProperties(true, false);
                                ribbon.InvalidateControl("selectedPortalValueLabel");
                            }
                        }
                        break;
                }
            }
            // einde nieuwe implementatie Portal selection
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), Properties.Resources.Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The stored administration is only restored when administration filtering is on.
        /// </summary>
        private void InitializeAdminUI()
        {
            if (this.AdministrationFiltering == true)
            {
                // The stored text is parsed with new Guid, which throws FormatException when the
                // value is not a valid Guid.
                string storedAdministrationId = manageCommonSettings.GetSettingValue("SelectedAdministrationId");
                if (!string.IsNullOrEmpty(storedAdministrationId))
                {
                    // Written to the field directly, bypassing the property, so the restored id is
                    // not persisted again and no label is reset before the details arrive.
                    this._selectedAdministrationId = new Guid(storedAdministrationId);
                    // The details are passed back through the property setters, so values that
                    // arrive are persisted and shown like a manual choice; the url callback can
                    // start a new settings load if the url differs.
                    BelreLor.Utils.LoadAdministrationDetails(this._selectedAdministrationId, manageCommonSettings, this.SiteCollectionUrl, (value) => { this.SiteCollectionUrl = value; }, (value) => { this.SelectedAdministrationId = value; }, (value) => { this.SelectedAdministrationName = value; }, (value) => { this.SelectedAdministrationSubjectDossierUri = value; });
                }
            }
        }

        /// <summary>
        /// Called from the SiteCollectionUrl setter; the callback runs InitializeAdminUI and then
        /// invalidates every control so all labels and states are asked again.
        /// </summary>
        private void LoadAddInSettings()
        {
            BelreLor.PerformanceLogging.StartStopwatch();
            BelreLor.PerformanceLogging.LogMessage("start Word Ribbon LoadAddInSettings");
            System.Action callback = () =>
            {
                InitializeAdminUI();

                // The handle can still be null here when the url is set before OnLoad has run.
                if (ribbon != null)
                    ribbon.Invalidate();
                BelreLor.PerformanceLogging.LogMessage("eind Word Ribbon LoadAddInSettings");
                BelreLor.PerformanceLogging.AppendToLogFileAndReset();

            };

            // The threading choice, the dispatcher of the calling thread and the settings object
            // are handed over together with the callback that finishes the load.
            BelreLor.Utils.LoadAddInSettings(this.SiteCollectionUrl, this.LoadSettingsInThread, callback, System.Windows.Threading.Dispatcher.CurrentDispatcher, (System.Configuration.ApplicationSettingsBase)Properties.Settings.Default);
        }

        public bool OptionallyShowPortalSelectionAndSetProperties(bool showErrorMessage, bool showPortalSelectionWindow = true)
        {
            // Loads triggered by the url callback run with threading off while the portal helper
            // runs, and threading is switched back on afterwards.
            this.LoadSettingsInThread = false;
            // Callback order matters: clearing the administration id comes before setting the url,
            // so the administration of the old portal is gone before settings for the new one
            // load.
            bool portalWindowIsDisplayed = BelreLor.Utils.OptionallyShowPortalSelection(showPortalSelectionWindow, showErrorMessage, this.manageCommonSettings, (value) => { this.SelectedAdministrationId = value; }, (value) => { this.SiteCollectionUrl = value; });
            this.LoadSettingsInThread = true;
            return portalWindowIsDisplayed;
        }
        /// <summary>
        /// Callers carry on only when this returns true; the setters passed in keep id, name and
        /// uri here in step with the choice made.
        /// </summary>
        public bool OptionallyShowAdminSelectionAndSetProperties()
        {
            // The current id and filtering flag let the helper decide whether a dialog is needed
            // at all.
            return BelreLor.Utils.OptionallyShowAdminSelection(this.AdministrationFiltering, this.SelectedAdministrationId, (value) => { this.SelectedAdministrationId = value; }, (value) => { this.SelectedAdministrationName = value; }, (value) => { this.SelectedAdministrationSubjectDossierUri = value; }, this.SiteCollectionUrl);
        }
        private void CheckWordUpdate()
        {
            // The flag marks that a Word update happened; the migration below runs once and the
            // flag is then cleared and saved.
            if (DorneRen.Properties.Settings.Default.WordUpdateOccured == true)
            {
                // Upgrade copies the user settings kept under the previous application version
                // into the current one.
                DorneRen.Properties.Settings.Default.Upgrade();
                DorneRen.Properties.Settings.Default.WordUpdateOccured = false;
                DorneRen.Properties.Settings.Default.Save();
                // The settings of the shared library are migrated as well, so both settings stores
                // stay in step.
                BelreLor.Properties.Settings.Default.Upgrade();
                BelreLor.Properties.Settings.Default.Save();
            }
        }

        public void InvalidateControl(string controlName)
        {
            // Null or empty control names are ignored; any other name still needs OnLoad to have
            // set the handle.
            if (string.IsNullOrEmpty(controlName) == false)
                ribbon.InvalidateControl(controlName);
        }
        #endregion Methods 
    }
}
