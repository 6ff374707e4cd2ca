/*
 * Supplies the Outlook ribbon for the add-in. Office asks it for the ribbon XML, then calls its
 * label, supertip, enabled, visible, image and dropdown methods by control ID, and its click
 * handlers when controls are used. The callbacks share add-in-wide state on Globals.ThisAddIn
 * (portal, site collection URL, administration, explorer selection, credentials) and per-window
 * state on the OutlookInspector found for each control. Most server actions first make sure a
 * portal and an administration are known, then open a modal window and, on OK, copy its choices
 * back or send the mail. Send-and-save is split: the choices are parked on the inspector, and the
 * save runs once the sent copy reaches Sent Items.
 */
using Microsoft.Office.Core;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using BelreLor;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;


namespace MelviRio
{
    /// <summary>
    /// Office reaches IRibbonExtensibility and every public callback below through COM, so the
    /// class must be COM-visible; callback names must match those in the ribbon XML.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class mailRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Set once in Ribbon_Load. Invalidate or InvalidateControl on it makes Office call the
        /// Get* callbacks again, which is how state changes made by the click handlers reach the
        /// screen.
        /// </summary>
        public IRibbonUI ribbon;
        /// <summary>
        /// True only when the last ribbon requested was the mail compose ribbon.
        /// </summary>
        private bool isNewmailItem;
        /// <summary>
        /// Last ribbon ID Office passed to GetCustomUI; one instance serves every window, so this
        /// holds the most recent request.
        /// </summary>
        private string activeRibbonID;
        /// <summary>
        /// Read in Ribbon_Load for the recent portal and passed to Utils when the portal selection
        /// runs.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;
        /// <summary>
        /// Key generated for the most recent send-and-save; the inspector keeps its own copy, and
        /// the sent mail carries it as the "uniqueKey" user property.
        /// </summary>
        private Guid uniqueMailItemId;
        /// <summary>
        /// Sent Items collection watched for send-and-save. It is kept in a field so the COM Items
        /// object and its ItemAdd handler stay alive; a local would let the wrapper be collected
        /// and the event stop firing.
        /// </summary>
        private Items sentItems;
        /// <summary>
        /// "Party", "Invoice" or "Meeting", set by the matching load-views click. It is one value
        /// for the whole ribbon, not per window, and GetLabel uses it to decide which of the three
        /// view labels shows the chosen view.
        /// </summary>
        private string typeOfDistribution;

        #region Constructor
        public mailRibbon()
        {
            this.manageCommonSettings = new ManageCommonSettings();
        }
        #endregion

        #region IRibbonExtensibility Members

        /// <summary>
        /// Office calls this once per ribbon type. The same XML is returned for every ID;
        /// per-window differences come from the Get* callbacks, not from different markup.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            this.activeRibbonID = ribbonID;
            this.isNewmailItem = ribbonID == "Microsoft.Outlook.Mail.Compose";
            // Looked up case-insensitively among the assembly's embedded resources; null comes
            // back if no resource has this name.
            return GetResourceText("MelviRio.mailRibbon.xml");
        }

        #endregion

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, select the Ribbon XML item in Solution Explorer and then press F1
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            // Runs before anything else reads settings, so a settings upgrade after an Outlook
            // update is applied first.
            CheckOutlookUpdate();

            // Stored here so the click handlers can invalidate the ribbon later.
            this.ribbon = ribbonUI;

            // An empty or missing value leaves the add-in's current portal unchanged.
            string recentSelectedPortal = this.manageCommonSettings.GetSettingValue("RecentPortal");
            if (!string.IsNullOrEmpty(recentSelectedPortal))
            {
                Globals.ThisAddIn.SelectedPortal = recentSelectedPortal;
            }
        }

        /// <summary>
        /// Called by Office for each control's label. The inspector lookup runs once up front
        /// because several cases need it; it is null when the control is not in an item window, and
        /// those cases then keep "-". Unknown IDs also get "-".
        /// </summary>
        public string GetLabel(Microsoft.Office.Core.IRibbonControl control)
        {
            string returnValue = "-";
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);

            switch (control.Id)
            {
                case "explorerGroup":
                    returnValue = "TalvoLix";
                    break;

                case "selectedAdminLabel":
                case "selectedAdminLabelInTab":
                    returnValue = Properties.Resources.AdmnistrationLabelText;
                    break;

                case "selectedAdminValueLabel":
                case "selectedAdminValueLabelInTab":
                    // Shows the chosen administration's name only when an administration ID is
                    // set; Guid.Empty means none chosen yet.
                    returnValue = !Globals.ThisAddIn.SelectedAdministrationId.Equals(Guid.Empty)
                                              ? Globals.ThisAddIn.SelectedAdministrationName
                                              : "-";
                    break;

                case "setAdministrationButton":
                case "setAdministrationButtonInTab":
                    returnValue = Properties.Resources.AdministrationButtonText;
                    break;

                case "administrationGroupInTab":
                    returnValue = Properties.Resources.AdministrationGroupText;
                    break;
                case "selectedPortalLabel":
                    returnValue = Properties.Resources.PortalLabelText;
                    break;
                case "selectedPortalValueLabel":
                    if (!string.IsNullOrEmpty(Globals.ThisAddIn.SelectedPortal))
                    {
                        // Names longer than 25 characters are cut to 24 and given "....". A
                        // 30-character portal becomes 24 characters plus four dots, 28 in all; a
                        // name of exactly 25 is shown whole.
                        returnValue = Globals.ThisAddIn.SelectedPortal.Length > 25
                            ? String.Concat(Globals.ThisAddIn.SelectedPortal.Substring(0, 24), "....")
                            : Globals.ThisAddIn.SelectedPortal;
                    }
                    else
                    {
                        returnValue = "-";
                    }
                    break;
                case "setPortalButton":
                    returnValue = Properties.Resources.PortalButtonText;
                    break;
                    
                case "saveButtonFromAdminGroup":
                    returnValue = Properties.Resources.buttonSave_Label;
                    break;

                case "saveAsMessageButtonFromAdminGroup":
                    returnValue = Properties.Resources.saveAsMessageContextMenuButton_Label;
                    break;
                    
                case "aboutButton":
                    returnValue = Properties.Resources.buttonAbout_Label;
                    break;

                case "saveItemContextMenuButton":
                    returnValue = Properties.Resources.saveItemContextMenuButton_Label;
                    break;

                case "saveAsMessageContextMenuButton":
                    returnValue = Properties.Resources.saveAsMessageContextMenuButton_Label;
                    break;

                case "saveItemsContextMenuButton":
                    returnValue = Properties.Resources.saveItemsContextMenuButton_Label;
                    break;

                case "groupMailFunctions":
                    returnValue = Properties.Resources.groupFunctions_Label;
                    break;

                case "sendSaveButton":
                    returnValue = Properties.Resources.buttonSendSave_Label;
                    break;

                case "saveButton":
                    returnValue = Properties.Resources.buttonSave_Label;
                    break;

                case "attachButton":
                    returnValue = Properties.Resources.attachButton_Label;
                    break;

                case "groupDistributionList":
                    returnValue = Properties.Resources.groupDistributionList_Label;
                    break;

                case "distributionListButton":
                    returnValue = Properties.Resources.distributionList_Button_Label;
                    break;

                case "selectedListLabel":
                    returnValue = Properties.Resources.selectedListLabel;
                    break;

                case "selectedListValueLabel":
                    if (existingInspectorWindow != null)
                    {
                        // The label names the list only when exactly one is selected. With two or
                        // more, GetVisible hides this label and shows the dropdown instead; with
                        // none the label reads "-".
                        returnValue = (existingInspectorWindow.SelectedDistributionListsNames.Count() == 1)
                                          ? existingInspectorWindow.SelectedDistributionListsNames.First()
                                          : "-";
                    }
                    break;

                case "selectionButton":
                    returnValue = Properties.Resources.selectionButton_Label;
                    break;

                case "selectionLabel":
                    returnValue = Properties.Resources.selectionLabel_Label;
                    break;

                case "selectionValueLabel":
                    if (existingInspectorWindow != null)
                    {
                        // Guid.Empty means no selection chosen, so "-" is shown instead of the
                        // stored name.
                        returnValue = existingInspectorWindow.SelectedSelectionId.Equals(Guid.Empty)
                                          ? "-"
                                          : existingInspectorWindow.SelectedSelectionName;
                    }
                    break;

                case "selectedInvoiceViewLabel":
                    // The invoice view label shows the chosen view only after the invoice
                    // load-views button set typeOfDistribution; after any other load-views click
                    // it reads "View: -".
                    if (typeOfDistribution == "Invoice")
                    {
                        returnValue = DisplaySelectedView(returnValue, existingInspectorWindow);
                    }
                    else
                    {
                        returnValue = "View: -";
                    }
                    break;
                case "selectedMeetingViewLabel":
                   // Same rule as the invoice label, keyed to "Meeting".
                   if (typeOfDistribution == "Meeting")
                    {
                        returnValue = DisplaySelectedView(returnValue, existingInspectorWindow);
                    }
                    else
                    {
                        returnValue = "View: -";
                    }
                    break;
                case "selectedViewLabel":
                    // Shows the view after the party load-views click. Otherwise it reads "View:
                    // -" when the window sends through the server (server distribution, or a view
                    // plus a selection), and is empty in every other case so the label takes no
                    // visible text.
                    if (typeOfDistribution == "Party")
                    {
                        returnValue = DisplaySelectedView(returnValue, existingInspectorWindow);
                    }
                    else if (existingInspectorWindow != null && (existingInspectorWindow.IsServerDistribution || (!String.IsNullOrEmpty(existingInspectorWindow.SelectedView) && !existingInspectorWindow.SelectedSelectionId.Equals(Guid.Empty))))
                    {
                        returnValue = "View: -";
                    }
                    else
                    {
                        returnValue = "";
                    }
                        break;

                case "loadViewsButton":
                case "loadMeetingViewsButton":
                case "loadInvoiceViewsButton":
                    returnValue = Properties.Resources.loadViewsButton;
                    break;

                case "sendListServerButton":
                    returnValue = Properties.Resources.sendListServerButton_Label;
                    break;

                case "groupFields":
                    returnValue = Properties.Resources.fieldsGroupLabel;
                    break;

                case "wccFieldsDropDown":
                    returnValue = Properties.Resources.MeetingWccFields_DropDown_Label;
                    break;

                case "addToSubjectCheckBox":
                    returnValue = Properties.Resources.MeetingAddToSubject_CheckBox_Label;
                    break;

                case "addWccFieldButton":
                    returnValue = Properties.Resources.MeetingAddWccField_Button_Label;
                    break;

                case "groupMeeting":
                    returnValue = Properties.Resources.groupMeetingFunctions_Label;
                    break;

                case "meetingMailButton":
                    returnValue = Properties.Resources.MeetingMailButton_Label;
                    break;

                case "groupInvoice":
                    returnValue = Properties.Resources.groupInvoiceFunctions_Label;
                    break;

                case "invoiceMailButton":
                    returnValue = Properties.Resources.InvoiceMailButton_Label;
                    break;

                case "groupHelpdeskFunctions":
                    returnValue = Properties.Resources.groupHelpdeskFunctions_Label;
                    break;

                case "createContactButton":
                    returnValue = Properties.Resources.createContactLabel;
                    break;

                case "createContactAndSendButton":
                    returnValue = Properties.Resources.createContactAndSendLabel;
                    break;
            }

            // Falls through with "-" for any control ID not listed above.
            return returnValue;
        }

        /// <summary>
        /// Formats the inspector's SelectedView as "View: name". The first three characters are
        /// dropped, and text after the last underscore becomes a bracketed suffix. Example:
        /// "abcSales_2" becomes "Sales_2", the last "_" is at index 5, so the result is "View:
        /// Sales (2)". With a null window the caller's value comes back unchanged.
        /// </summary>
        private static string DisplaySelectedView(string returnValue, OutlookInspector existingWindow)
        {
            if (existingWindow != null)
            {
                if (String.IsNullOrEmpty(existingWindow.SelectedView))
                {
                    returnValue = "View: -";
                }
                else
                {
                       // Assumes SelectedView has at least three characters; a shorter non-empty
                       // value would make Substring throw.
                       var viewName = existingWindow.SelectedView.Substring(3);
                       // Only the last underscore counts: "abcA_B_3" gives "A_B (3)".
                       if (viewName.LastIndexOf("_") >= 0)
                       {
                           var version = viewName.Substring(viewName.LastIndexOf("_") + 1);
                           viewName = viewName.Substring(0, viewName.LastIndexOf("_")) + " (" + version + ")";
                       }
                       returnValue = "View: " + viewName;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Supertip callback; unlisted controls get "-".
        /// </summary>
        public string GetSupertip(Microsoft.Office.Core.IRibbonControl control)
        {
            var returnValue = "-";

            switch (control.Id)
            {
                case "saveButtonFromAdminGroup":
                    returnValue = Properties.Resources.buttonSave_SuperTip;
                    break;

                case "aboutButton":
                    returnValue = Properties.Resources.buttonAbout_Supertip;
                    break;

                case "sendSaveButton":
                    returnValue = Properties.Resources.buttonSendSave_Supertip;
                    break;

                case "saveButton":
                    returnValue = Properties.Resources.buttonSave_SuperTip;
                    break;

                case "attachButton":
                    returnValue = Properties.Resources.attachButton_Supertip;
                    break;

                case "distributionListButton":
                    returnValue = Properties.Resources.distributionList_Button_Supertip;
                    break;

                case "selectionButton":
                    returnValue = Properties.Resources.selectionButton_Supertip;
                    break;

                case "loadMeetingViewsButton":
                case "loadInvoiceViewsButton":
                case "loadViewsButton":
                    // The three load-views buttons reuse their label text as the supertip.
                    returnValue = Properties.Resources.loadViewsButton;
                    break;

                case "sendListServerButton":
                    returnValue = Properties.Resources.sendListServerButton_Supertip;
                    break;

                case "addWccFieldButton":
                    returnValue = Properties.Resources.MeetingAddWccField_Button_Supertip;
                    break;

                case "meetingMailButton":
                    returnValue = Properties.Resources.MeetingMailButton_Supertip;
                    break;

                case "invoiceMailButton":
                    returnValue = Properties.Resources.InvoiceMailButton_Supertip;
                    break;

                case "createContactButton":
                    returnValue = Properties.Resources.createContactSuperTip;
                    break;

                case "createContactAndSendButton":
                    returnValue = Properties.Resources.createContactAndSendSuperTip;
                    break;
                case "setPortalButton":
                    returnValue = Properties.Resources.PortalButtonSuperTip;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Enabled callback. Anything not listed is disabled, so a new control needs a case here or
        /// a ribbon XML without getEnabled.
        /// </summary>
        public Boolean GetEnabled(Microsoft.Office.Core.IRibbonControl control)
        {
            var returnValue = false;
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);

            switch (control.Id)
            {
                case "saveButton":
                    // Enabled when either the explorer selection or the inspector's selected items
                    // holds at least one mail.
                    returnValue = (Globals.ThisAddIn.SelectedExplorerMailItems != null &&
                                   Globals.ThisAddIn.SelectedExplorerMailItems.Count > 0) ||
                                  (existingInspectorWindow != null && existingInspectorWindow.SelectedMailItems.Count > 0);
                    break;

                case "saveItemContextMenuButton":
                case "saveAsMessageContextMenuButton":
                case "saveItemsContextMenuButton":
                case "saveButtonFromAdminGroup":
                case "saveAsMessageButtonFromAdminGroup":
                    // These explorer-only buttons ignore the inspector and depend only on the
                    // explorer selection.
                    returnValue = (Globals.ThisAddIn.SelectedExplorerMailItems != null &&
                                   Globals.ThisAddIn.SelectedExplorerMailItems.Count > 0);
                    break;

                case "sendSaveButton":
                    if (existingInspectorWindow != null)
                    {
                        // Send-and-save needs at least one of To, CC or BCC filled; the strings
                        // are the display text Outlook builds from the recipients.
                        returnValue = (!string.IsNullOrEmpty(existingInspectorWindow.MailItem.To) ||
                                       !string.IsNullOrEmpty(existingInspectorWindow.MailItem.CC) ||
                                       !string.IsNullOrEmpty(existingInspectorWindow.MailItem.BCC));
                    }
                    break;

                case "attachButton":
                    returnValue = (Globals.ThisAddIn.SelectedExplorerMailItems != null &&
                                   Globals.ThisAddIn.SelectedExplorerMailItems.Count > 0) ||
                                  (existingInspectorWindow != null && existingInspectorWindow.SelectedMailItems.Count > 0);
                    break;

                case "wccFieldsDropDown":
                case "addWccFieldButton":
                case "addToSubjectCheckBox":
                    if (existingInspectorWindow != null)
                    {
                        // Field insertion is enabled only after a view has loaded columns into
                        // WccFields.
                        returnValue = (existingInspectorWindow.WccFields != null && existingInspectorWindow.WccFields.Count() > 0);
                    }
                    break;

                case "sendListServerButton":
                case "loadViewsButton":
                    if (existingInspectorWindow != null)
                    {
                        // Server sending needs either server distribution lists or both a view and
                        // a selection; the same test drives the "View: -" label in GetLabel.
                        returnValue = existingInspectorWindow.IsServerDistribution || (!String.IsNullOrEmpty(existingInspectorWindow.SelectedView) && !existingInspectorWindow.SelectedSelectionId.Equals(Guid.Empty));
                    }
                    break;

                case "createContactButton":
                    // Contact creation works on a single mail, so exactly one selected item is
                    // required, in the explorer or the inspector.
                    returnValue = (Globals.ThisAddIn.SelectedExplorerMailItems != null &&
                                   Globals.ThisAddIn.SelectedExplorerMailItems.Count == 1) ||
                                  (existingInspectorWindow != null && existingInspectorWindow.SelectedMailItems.Count == 1);
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Visible callback. Unlike GetEnabled, unknown IDs default to visible.
        /// </summary>
        public bool GetVisible(IRibbonControl control)
        {
            var returnValue = false;
            OutlookInspector existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);

            var inspectorIsMailItem = true;
            if (existingInspectorWindow != null)
            {
                // Outside an item window this stays true. In a window it is true for an unsent
                // mail, or a sent one marked as from export. A received or sent mail opened for
                // reading gives false, which hides the send functions and shows saveButton and
                // createContactButton.
                inspectorIsMailItem = (existingInspectorWindow.MailItem != null) && (!existingInspectorWindow.MailItem.Sent || existingInspectorWindow.IsMailFromExport);
            }

            switch (control.Id)
            {
                case "welreroTab":
                    // The add-in's own tab appears only in item windows.
                    returnValue = (existingInspectorWindow != null);
                    break;

                case "setAdministrationButton":
                case "selectedAdminValueLabel":
                case "selectedAdminLabel":
                case "selectedAdminSeparator":
                case "administrationGroupInTab":
                    // Administration controls appear only when the add-in filters by
                    // administration.
                    returnValue = Globals.ThisAddIn.AdministrationFiltering;
                    break;

                case "groupMailFunctions":
                case "saveButtonFromAdminGroup":
                case "saveAsMessageButtonFromAdminGroup":
                case "saveButtonFromAdminGroupSeparator":
                case "saveItemContextMenuButton":
                case "saveAsMessageContextMenuButton":
                case "saveItemsContextMenuButton":
                    // Mail-group and save buttons are hidden in appointment windows and otherwise
                    // follow the ShowMailGroup setting.
                    returnValue = (MelviRio.Properties.Settings.Default.Ribbon_ShowMailGroup && (existingInspectorWindow == null || existingInspectorWindow.AppointmentItem == null));
                    break;
                case "groupMeeting":
                    // Meeting and invoice groups need a setting, an editable mail window and no
                    // appointment.
                    returnValue = MelviRio.Properties.Settings.Default.Ribbon_ShowMeetingGroup && inspectorIsMailItem && existingInspectorWindow != null && existingInspectorWindow.AppointmentItem == null;
                    break;
                case "groupInvoice":
                    returnValue = MelviRio.Properties.Settings.Default.Ribbon_ShowInvoiceGroup && inspectorIsMailItem && existingInspectorWindow != null && existingInspectorWindow.AppointmentItem == null;
                    break;
                case "groupDistributionList":
                    // The distribution group also shows in appointment windows, since lists can be
                    // chosen for an appointment.
                    returnValue = MelviRio.Properties.Settings.Default.Ribbon_ShowDistributionGroup && (inspectorIsMailItem || existingInspectorWindow.AppointmentItem != null);
                    break;
                case "loadViewsButton":
                case "sendListServerButton":
                    returnValue = existingInspectorWindow != null && existingInspectorWindow.AppointmentItem == null;
                    break;
                case "groupHelpdeskFunctions":
                    returnValue = MelviRio.Properties.Settings.Default.Ribbon_ShowHelpdeskGroup && existingInspectorWindow != null && existingInspectorWindow.AppointmentItem == null;
                    break;
                case "selectionButton":
                case "selectionValueLabel":
                case "selectionLabel":
                case "separator2":
                case "separator3":
                    returnValue = existingInspectorWindow != null && existingInspectorWindow.AppointmentItem == null;
                    break;
                case "createContactButton":
                case "saveButton":
                    // Save and create-contact appear in a window only when it is not an editable
                    // mail, for example a received mail being read.
                    returnValue = !inspectorIsMailItem && existingInspectorWindow.AppointmentItem == null;
                    break;

                case "selectedListDropDown":
                    if (existingInspectorWindow != null)
                    {
                        // The dropdown and the single-name label are exclusive: more than one list
                        // shows the dropdown, one or none shows the label.
                        returnValue = (existingInspectorWindow.SelectedDistributionLists.Count() > 1);
                    }
                    break;

                case "selectedListValueLabel":
                    if (existingInspectorWindow != null)
                    {
                        returnValue = (existingInspectorWindow.SelectedDistributionLists.Count() <= 1);
                    }
                    break;

                case "createContactAndSendButton":
                case "sendSaveButton":
                case "groupFields":
                    // These need an editable mail (or the explorer, where inspectorIsMailItem
                    // stays true).
                    returnValue = inspectorIsMailItem;
                    break;

                case "attachButton":
                    // Attaching documents from the document library needs the
                    // AllowSPDocumentsAsAttachments setting and an appointment or an unsent mail.
                    returnValue = Properties.Settings.Default.AllowSPDocumentsAsAttachments && existingInspectorWindow != null && (existingInspectorWindow.AppointmentItem != null || (existingInspectorWindow.MailItem != null && !existingInspectorWindow.MailItem.Sent));
                    break;

                default:
                    returnValue = true;
                    break;
            }

            return returnValue;
        }

        public Bitmap GetCustomImage(Microsoft.Office.Core.IRibbonControl control)
        {
            // Every control using this image callback gets the same icon.
            return Properties.Resources.wcc_icon;
        }
        #endregion

        #region button related

        public void ButtonAbout_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var aboutForm = new AboutWindow();
            // The changelog XML is embedded as a resource and handed to the about window with the
            // current portal.
            aboutForm.ChangelogXml = Properties.Resources.Changelog;
            aboutForm.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
            aboutForm.ShowDialog();
        }

        /// <summary>
        /// Saves mail to the portal, from an item window or from the explorer selection.
        /// </summary>
        public void ButtonSave_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            // Without a known site collection URL the portal selection is shown first; if the user
            // still sets none, the second test below stops the save.
            if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
            {
                OptionallyShowPortalSelectionAndSetProperties(true, true);
            }

            // The administration check runs only once the URL is known, because it uses that URL.
            if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
            {
                bool userCancelledSave = false;
                var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
                SaveWindow w = null;
                if (existingInspectorWindow != null)
                {
                    // One item opens the single-mail form of SaveWindow on the window's own
                    // MailItem; several use the array form.
                    if (existingInspectorWindow.SelectedMailItems.Count() == 1)
                    {
                        w = new SaveWindow(existingInspectorWindow.MailItem);
                    }
                    else
                    {
                        w = new SaveWindow(existingInspectorWindow.SelectedMailItems.ToArray());
                    }
                    w.MailFromExport = existingInspectorWindow.IsMailFromExport;
                }
                else
                {
                    // Non-mail items in the explorer selection get a warning listing their
                    // subjects; OK continues with the mail items only, Cancel stops the save.
                    if (Globals.ThisAddIn.SelectionContainsNonmailitem)
                    {
                        var errorMessage = Properties.Resources.SelectionContainsNonmailitemErrorTextpart1 + Environment.NewLine + Environment.NewLine + Properties.Resources.SelectionContainsNonmailitemErrorTextpart2;
                        // The joined text must contain a {0} placeholder for the count; each
                        // subject is then added on its own line after a bullet.
                        errorMessage = string.Format(errorMessage, Globals.ThisAddIn.SelectedExplorerNonmailitemsSubjects.Count.ToString());

                        Globals.ThisAddIn.SelectedExplorerNonmailitemsSubjects.ForEach(subject => { errorMessage += Environment.NewLine + "• " + subject; });

                        userCancelledSave = System.Windows.Forms.MessageBox.Show(errorMessage, Properties.Resources.SelectionContainsNonmailitemErrorCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.Cancel;
                    }

                    if (!userCancelledSave)
                    {
                        if (Globals.ThisAddIn.SelectedExplorerMailItems.Count() == 1)
                        {
                            var selectedItem = Globals.ThisAddIn.SelectedExplorerMailItems.First();
                            w = new SaveWindow(selectedItem);
                            // For a single explorer item the export flag comes from
                            // OutlookInspector.ProcessMail; several items never count as from
                            // export.
                            w.MailFromExport = selectedItem != null && OutlookInspector.ProcessMail(selectedItem);
                        }
                        else
                        {
                            w = new SaveWindow(Globals.ThisAddIn.SelectedExplorerMailItems.ToArray());
                            w.MailFromExport = false;
                        }
                    }
                }

                // w is assigned on every path that reaches here with userCancelledSave false.
                if (!userCancelledSave)
                {
                    w.WindowNavigationAction = SaveWindow.NavigationAction.SaveMailItem;
                    w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    w.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
                    w.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                    w.AdministrationSubjectDossierUri = Globals.ThisAddIn.SelectedAdministrationSubjectDossierUri;
                    w.AdministrationNameToFilter = Globals.ThisAddIn.SelectedAdministrationName;
                    w.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;

                    w.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Shows SaveWindow in send-and-save mode. On OK the choices are stored on the inspector,
        /// the mail is tagged and sent, and SentItems_ItemAdd finishes the save once the sent copy
        /// appears.
        /// </summary>
        public void SendSaveButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                {
                    OptionallyShowPortalSelectionAndSetProperties(true, true);
                }

                if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
                {
                    SaveWindow w = new SaveWindow(existingInspectorWindow.MailItem);
                    w.WindowNavigationAction = SaveWindow.NavigationAction.SendAndSaveMailItem;
                    w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    w.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
                    w.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                    w.AdministrationSubjectDossierUri = Globals.ThisAddIn.SelectedAdministrationSubjectDossierUri;
                    w.AdministrationNameToFilter = Globals.ThisAddIn.SelectedAdministrationName;
                    w.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;
                    w.MailFromExport = existingInspectorWindow.IsMailFromExport;

                    var result = w.ShowDialog();
                    // A null or false dialog result leaves the mail unsent and nothing stored.
                    if (result.HasValue && result.Value)
                    {
                        // The mail is saved once it is sent: the choices wait on the window's state until
                        // the sent mail, marked with its unique key, arrives in Sent Items.
                        this.uniqueMailItemId = Guid.NewGuid();
                        existingInspectorWindow.UniqueMailItemId = this.uniqueMailItemId;
                        existingInspectorWindow.SendMail = true;
                        existingInspectorWindow.FileName = w.FileName;
                        existingInspectorWindow.SaveDestinations = w.SaveDestinations;
                        existingInspectorWindow.RegisterDistribution = w.RegisterDistribution;
                        existingInspectorWindow.NavigateToDossier = w.NavigateToDossier;
                        existingInspectorWindow.NavigateToProperties = w.NavigateToProperties;
                        // Credentials are held add-in-wide so the later save in SentItems_ItemAdd
                        // can reuse them without asking again.
                        Globals.ThisAddIn.Credentials = w.Credentials;

                        // The key is written to the mail before Send so it travels with the copy
                        // that lands in Sent Items.
                        existingInspectorWindow.MailItem.UserProperties.Add("uniqueKey", OlUserPropertyType.olText).Value = this.uniqueMailItemId.ToString();

                        // The handler is attached only once, however many mails are sent, so one
                        // Sent Items arrival never triggers a double save.
                        if (this.sentItems == null)
                        {
                            this.sentItems = Globals.ThisAddIn.Application.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
                            this.sentItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(SentItems_ItemAdd);
                        }

                        try
                        {
                            existingInspectorWindow.MailItem.Send();
                        }
                        catch (System.Exception e)
                        {
                            // A failed send clears SendMail so a later arrival in Sent Items with
                            // this key is ignored.
                            existingInspectorWindow.SendMail = false;
                            var ew = new ExceptionWindow(Properties.Resources.UnexpectedMailError, e);
                            ew.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every item added to Sent Items, not only mails sent through this add-in, so it
        /// filters on the uniqueKey property.
        /// </summary>
        private void SentItems_ItemAdd(object item)
        {
            var sentMailItem = item as MailItem;
            // Mails without the property, and non-mail items, are skipped.
            if (sentMailItem != null && sentMailItem.UserProperties["uniqueKey"] != null)
            {
                // The key maps back to the inspector that started the send; the stored Guid string
                // is parsed back into a Guid.
                var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspectorByUniqueId(new Guid(sentMailItem.UserProperties["uniqueKey"].Value.ToString()));
                // SendMail false means that send failed or was already handled, so no save
                // happens.
                if (existingInspectorWindow != null && existingInspectorWindow.SendMail)
                {
                    SaveWindow w = new SaveWindow(sentMailItem);
                    w.WindowNavigationAction = SaveWindow.NavigationAction.SendAndSaveMailItemSave;
                    w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    w.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
                    // Reuses the credentials captured when the first SaveWindow closed, together
                    // with the file name and destinations chosen then.
                    w.Credentials = Globals.ThisAddIn.Credentials;
                    w.FileName = existingInspectorWindow.FileName;
                    w.SaveDestinations = existingInspectorWindow.SaveDestinations;
                    w.RegisterDistribution = existingInspectorWindow.RegisterDistribution;
                    w.NavigateToDossier = existingInspectorWindow.NavigateToDossier;
                    w.NavigateToProperties = existingInspectorWindow.NavigateToProperties;
                    w.MailFromExport = existingInspectorWindow.IsMailFromExport;
                    w.ShowDialog();

                    // the window the mail was sent from closed when it was sent; its state goes now
                    existingInspectorWindow.SendMail = false;
                    existingInspectorWindow.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the document picker to attach portal documents to the window's mail. Unlike the
        /// other actions it does not offer the portal selection; nothing happens until a portal is
        /// known.
        /// </summary>
        public void ButtonAttach_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
            {
                var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
                if (existingInspectorWindow != null)
                {
                    try
                    {
                        // The picker needs a temp folder, so an empty temp path stops it with an
                        // error.
                        if (string.IsNullOrEmpty(Path.GetTempPath()))
                        {
                            var w = new ExceptionWindow(Properties.Resources.AttachSharePointDocument_TempPathInaccessible);
                            w.ShowDialog();
                        }
                        else
                        {
                            var w = new SelectDocumentWindow();

                            w.MailItem = existingInspectorWindow.MailItem;
                            w.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;

                            w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                            w.Application = Globals.ThisAddIn.Application;
                            w.ShowDialog();
                        }
                    }
                    catch (System.Security.SecurityException exception)
                    {
                        // Path.GetTempPath can throw SecurityException when access to the temp
                        // path is denied; it is reported with the same message.
                        var w = new ExceptionWindow(Properties.Resources.AttachSharePointDocument_TempPathInaccessible, exception);
                        w.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick distribution lists for the window's mail or appointment and stores
        /// them on the inspector.
        /// </summary>
        public void DistributionListButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
            {
                OptionallyShowPortalSelectionAndSetProperties(true, true);
            }

            if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
            {
                var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
                if (existingInspectorWindow != null)
                {
                    SelectDistributionListWindow selectDistributionListWindow = null;
                    if (existingInspectorWindow.MailItem != null)
                    {
                        selectDistributionListWindow = new SelectDistributionListWindow(existingInspectorWindow.MailItem);
                    }
                    // When both items exist, the appointment form replaces the mail form.
                    if (existingInspectorWindow.AppointmentItem != null)
                    {
                        selectDistributionListWindow = new SelectDistributionListWindow(existingInspectorWindow.AppointmentItem);
                    }

                    selectDistributionListWindow.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                    selectDistributionListWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    // The window is told how many lists were chosen before.
                    selectDistributionListWindow.NoOfPreviousSelectedDistributionLists = existingInspectorWindow.SelectedDistributionLists.Count;

                    var result = selectDistributionListWindow.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        // An accepted dialog replaces the whole earlier choice and also clears any
                        // selection, since a window sends either to lists or to a selection.
                        existingInspectorWindow.SelectedDistributionLists.Clear();
                        existingInspectorWindow.SelectedDistributionListsNames.Clear();
                        existingInspectorWindow.SelectedSelectionId = Guid.Empty;
                        existingInspectorWindow.SelectedSelectionName = string.Empty;
                        
                        if (selectDistributionListWindow.SelectedDistributionLists != null &&
                            selectDistributionListWindow.SelectedDistributionLists.Count > 0)
                        {
                            foreach (var item in selectDistributionListWindow.SelectedDistributionLists)
                            {
                                existingInspectorWindow.SelectedDistributionLists.Add(item);
                                existingInspectorWindow.SelectedDistributionListsNames.Add(item.Name);
                            }
                            existingInspectorWindow.IsServerDistribution = selectDistributionListWindow.IsServerDistribution;
                            // The duplicate-member rule is taken from the first selected list
                            // only.
                            existingInspectorWindow.DenyDuplicateMemberMailing = selectDistributionListWindow.SelectedDistributionLists[0].DenyDuplicateMemberMailing;
                            existingInspectorWindow.MailAllMembersWithNoMailingAddress = selectDistributionListWindow.MailAllMembersWithNoMailingAddress;
                            existingInspectorWindow.OverruleBlockMailing = selectDistributionListWindow.OverruleBlockMailing;
                        }
                    }
                }
            }
            // Runs even when the dialog is cancelled or no portal is known, so the labels always
            // reflect current state.
            this.ribbon.Invalidate();
        }

        /// <summary>
        /// Lets the user pick a selection (with a view) instead of distribution lists.
        /// </summary>
        public void Selection_Button_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
            {
                OptionallyShowPortalSelectionAndSetProperties(true, true);
            }

            if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
            {
                var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
                if (existingInspectorWindow != null)
                {
                    var selectSelectionWindow = new SelectSelectionWindow();
                    selectSelectionWindow.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                    selectSelectionWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    selectSelectionWindow.ShowSelectionSetSelection = false;
                    selectSelectionWindow.SourceIsOutlook = true;

                    var result = selectSelectionWindow.ShowDialog();
                    // Accepted only with both a view and a non-empty selection ID; otherwise the
                    // inspector keeps what it had.
                    if (result.HasValue && result.Value && !string.IsNullOrEmpty(selectSelectionWindow.SelectedView) && selectSelectionWindow.SelectedSelectionId != System.Guid.Empty)
                    {
                        existingInspectorWindow.SelectedSelectionId = selectSelectionWindow.SelectedSelectionId;
                        existingInspectorWindow.SelectedSelectionName = selectSelectionWindow.SelectedSelectionName;
                        existingInspectorWindow.SelectedView = selectSelectionWindow.SelectedView;
                        existingInspectorWindow.SelectedViewHasCharacteristics = (selectSelectionWindow.LoadedCharacteristics != null && selectSelectionWindow.LoadedCharacteristics.Count > 0);
                        existingInspectorWindow.DateForFilteringPeriodCharacteristics = selectSelectionWindow.SelectedDateForFiltering;

                        // The view's columns become the fields offered in the fields dropdown.
                        existingInspectorWindow.WccFields.Clear();
                        selectSelectionWindow.ViewColumns.ForEach(column => { existingInspectorWindow.WccFields.Add(column); });

                        // Choosing a selection drops any distribution lists, the reverse of
                        // DistributionListButton_Click.
                        existingInspectorWindow.SelectedDistributionLists.Clear();
                        existingInspectorWindow.SelectedDistributionListsNames.Clear();
                    }
                }
            }
            this.ribbon.Invalidate();
        }

        /// <summary>
        /// Shared gate for server, meeting and invoice sends. It returns true only when the mail
        /// has a subject, every {field} in subject and body is a known field, and a portal and
        /// administration are set. Each failure shows its own message and returns false.
        /// </summary>
        private bool PerformPreconditionChecks(OutlookInspector existingInspectorWindow)
        {
            bool returnValue = false;
            if (existingInspectorWindow != null)
            {
                // The draft is saved when the subject is empty, then the subject is read again;
                // only if it is still empty is the error shown.
                if (String.IsNullOrEmpty(existingInspectorWindow.MailItem.Subject))
                {
                    existingInspectorWindow.MailItem.Save();
                }
                if (String.IsNullOrEmpty(existingInspectorWindow.MailItem.Subject))
                {
                    var w = new ExceptionWindow(Properties.Resources.sendListServer_SubjectError);
                    w.Show();
                }
                else
                {
                    var originalSubject = existingInspectorWindow.MailItem.Subject;
                    var originalBody = existingInspectorWindow.MailItem.HTMLBody;
                    // Fields found in the HTML body are added to those from the subject before
                    // checking.
                    var fieldsInMailText = Utils.ExtractFields(originalSubject);
                    fieldsInMailText.AddRange(Utils.ExtractFields(originalBody));

                    IEnumerable<string> nonReplaceableTextFields = null;
                    if (existingInspectorWindow.WccFields != null)
                    {
                        // Except also drops duplicates. Example: subject "Hi {Name}", body with
                        // "{Code}", WccFields ["Name"]: the result is ["Code"], the error is shown
                        // and false is returned. With WccFields null no field check runs.
                        nonReplaceableTextFields = fieldsInMailText.Except(existingInspectorWindow.WccFields);
                    }
                    if ((nonReplaceableTextFields != null) && (nonReplaceableTextFields.Count() > 0))
                    {
                        // The unknown field names are joined with "&#x0a;", the XML character
                        // reference for a line feed, and framed by two of them above and below.
                        var w = new ExceptionWindow(
                            string.Format(
                                Properties.Resources.CorrectUnreplaceableFieldsBeforeSending,
                                "&#x0a;&#x0a;" + string.Join("&#x0a;",
                                nonReplaceableTextFields.ToArray()) + "&#x0a;&#x0a;")
                                );
                        w.Show();
                    }
                    else
                    {
                        // Unless the BelreLor setting allows special characters, the subject is
                        // rewritten by Utils before sending.
                        if (!BelreLor.Properties.Settings.Default.AllowSpecialCharactersInSubjectMail)
                        {
                            existingInspectorWindow.MailItem.Subject = Utils.RemoveInvalidCharactersFromSubject(originalSubject);
                        }

                        // The portal prompt comes last, after the subject and field checks have
                        // passed.
                        if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                        {
                            OptionallyShowPortalSelectionAndSetProperties(true, true);
                        }

                        if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
                        {
                            returnValue = true;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sends the mail through the server to the window's selection or distribution lists, then
        /// sends the Outlook mail itself on OK.
        /// </summary>
        public void SendListServerButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (PerformPreconditionChecks(existingInspectorWindow))
            {
                ServerDistribution ls;
                Guid adminIdToFilter = Guid.Empty;

                // The administration ID is passed only when the MultiAdministration setting is
                // "multiple" in any letter case; otherwise Guid.Empty goes to ServerDistribution.
                if (MelviRio.Properties.Settings.Default.MultiAdministration.ToLower() == "multiple")
                {
                    adminIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                }

                // A selection takes precedence; the distribution lists are used only when no
                // selection is set.
                if (!existingInspectorWindow.SelectedSelectionId.Equals(Guid.Empty))
                {
                    ls = new ServerDistribution(existingInspectorWindow.MailItem, existingInspectorWindow.SelectedSelectionId, existingInspectorWindow.SelectedSelectionName, existingInspectorWindow.SelectedView, adminIdToFilter, MelviRio.Properties.Settings.Default.MultiAdministration);
                }
                else
                {
                    ls = new ServerDistribution(existingInspectorWindow.MailItem, existingInspectorWindow.SelectedDistributionLists, existingInspectorWindow.SelectedView, adminIdToFilter, MelviRio.Properties.Settings.Default.MultiAdministration);
                }

                ls.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                ls.DenyDuplicateMemberMailing = existingInspectorWindow.DenyDuplicateMemberMailing;
                ls.ViewHasCharacteristics = existingInspectorWindow.SelectedViewHasCharacteristics;
                ls.DateForFilteringCharacteristics = existingInspectorWindow.DateForFilteringPeriodCharacteristics;
                ls.MailAllMembersWithNoMailingAddress = existingInspectorWindow.MailAllMembersWithNoMailingAddress;
                ls.OverruleBlockMailing = existingInspectorWindow.OverruleBlockMailing;
                // Uses credentials stored add-in-wide, which may be empty if no save has set them
                // yet.
                ls.Credentials = Globals.ThisAddIn.Credentials;

                var result = ls.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    try
                    {
                        // The Outlook mail is sent only after the server distribution dialog
                        // returns true.
                        existingInspectorWindow.MailItem.Send();
                    }
                    catch (System.Exception e)
                    {
                        var w = new ExceptionWindow(Properties.Resources.UnexpectedMailError, e);
                        w.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Loads party views for the window. The inspector is looked up from control.Context as an
        /// Inspector, unlike the invoice and meeting handlers, which pass the control.
        /// </summary>
        public void LoadViewsButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var originatingInspector = control.Context as Inspector;
            // typeOfDistribution is set before the lookup, so it changes even when no inspector is
            // found.
            typeOfDistribution = "Party";

            OutlookInspector existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(originatingInspector);
            if (existingInspectorWindow != null)
            {
                LoadViews("Party", existingInspectorWindow);
            }            
        }

        /// <summary>
        /// Loads invoice views; the ribbon is also invalidated here, after LoadViews already did
        /// so.
        /// </summary>
        public void LoadInvoiceViewsButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            typeOfDistribution = "Invoice";

            if (existingInspectorWindow != null)
            {
                LoadViews("Invoice", existingInspectorWindow);
            }
            this.ribbon.Invalidate();
        }

        public void LoadMeetingViewsButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            typeOfDistribution = "Meeting";

            if (existingInspectorWindow != null)
            {
                // The meeting button asks the view window for the "Participant" type while the
                // label state records "Meeting".
                LoadViews("Participant", existingInspectorWindow);
            }
            this.ribbon.Invalidate();
        }

        /// <summary>
        /// Shows SelectViewWindow for the given type and, on OK, stores the view, its filter date
        /// and whether it has characteristics on the window, replacing WccFields with the view's
        /// columns. Throws ArgumentNullException for an empty type or null window.
        /// </summary>
        public void LoadViews(string typeName, OutlookInspector outlookWindow)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            if (outlookWindow == null)
            {
                throw new ArgumentNullException("outlookwindow");
            }

            if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
            {
                OptionallyShowPortalSelectionAndSetProperties(true, true);
            }

            if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
            {
                var selectViewWindow = new SelectViewWindow(typeName);
                selectViewWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                // The view window receives the inspector's own list collection.
                selectViewWindow.SelectedDistributionLists = outlookWindow.SelectedDistributionLists;
                selectViewWindow.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;

                var result = selectViewWindow.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    outlookWindow.SelectedView = selectViewWindow.SelectedView;
                    outlookWindow.DateForFilteringPeriodCharacteristics = selectViewWindow.SelectedDateForFiltering;
                    outlookWindow.SelectedViewHasCharacteristics = (selectViewWindow.LoadedCharacteristics != null && selectViewWindow.LoadedCharacteristics.Count > 0);

                    // Cleared before copying so columns from an earlier view never remain.
                    outlookWindow.WccFields.Clear();
                    selectViewWindow.ViewColumns.ForEach(column => { outlookWindow.WccFields.Add(column); });

                }

                // The field controls are refreshed even after a cancelled dialog, inside the
                // portal-known branch only.
                ribbon.InvalidateControl("wccFieldsDropDown");
                ribbon.InvalidateControl("addToSubjectCheckBox");
                ribbon.InvalidateControl("addWccFieldButton");
            }
            // Runs on every path after the argument checks, so all labels, including the view
            // labels, are requested again.
            this.ribbon.Invalidate();
        }
        /// <summary>
        /// The checkbox state decides where AddWccFieldButton_Click puts the next field.
        /// </summary>
        public void AddToSubjectCheckBox_Click(Microsoft.Office.Core.IRibbonControl control, bool pressed)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                existingInspectorWindow.AddFieldToSubject = pressed;
            }
        }

        /// <summary>
        /// Inserts the chosen field, wrapped in braces, into the subject or the body.
        /// </summary>
        public void AddWccFieldButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null && !string.IsNullOrEmpty(existingInspectorWindow.SelectedWccField))
            {
                // the server replaces {field} with the member's value of that field (Utils.ExtractFields finds them)
                var field = "{" + existingInspectorWindow.SelectedWccField + "}";
                if (existingInspectorWindow.AddFieldToSubject)
                {
                    // Appended at the end of the subject; the cursor position is not used there.
                    existingInspectorWindow.MailItem.Subject += field;
                }
                else
                {
                    // the mail's body is a Word document: the field goes in at its cursor
                    Microsoft.Office.Interop.Word.Windows windows = ((dynamic)existingInspectorWindow.Inspector.WordEditor).Windows;
                    // Word collections are 1-based, so index 1 is the first window; InsertAfter
                    // places the text after the current selection.
                    windows[1].Selection.InsertAfter(field);
                }
            }
        }

        public void MeetingMailButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var outlookWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (outlookWindow != null)
            {
                ShowMeetingWindow(outlookWindow);
            }
        }

        /// <summary>
        /// Runs the shared checks, shows the meeting window with the window's view, and sends the
        /// mail on OK.
        /// </summary>
        private void ShowMeetingWindow(OutlookInspector existingInspectorWindow)
        {
            
            if (PerformPreconditionChecks(existingInspectorWindow))
            {

                // The window works on the inspector's own MailItem, so its changes are in the mail
                // that Send sends.
                var selectMeetingWindow = new SelectMeetingWindow(existingInspectorWindow.MailItem);

                selectMeetingWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                selectMeetingWindow.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                selectMeetingWindow.SelectedView = existingInspectorWindow.SelectedView;
                selectMeetingWindow.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;
                var result = selectMeetingWindow.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    try
                    {
                        existingInspectorWindow.MailItem.Send();
                    }
                    catch (System.Exception e)
                    {
                        var w = new ExceptionWindow(Properties.Resources.UnexpectedMailError, e);
                        w.Show();
                    }
                }

            }
        }

        public void InvoiceMailButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            OutlookInspector existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                ShowInvoiceWindow(existingInspectorWindow);
            }
        }

        /// <summary>
        /// Same flow as ShowMeetingWindow, with the invoice window.
        /// </summary>
        private void ShowInvoiceWindow(OutlookInspector existingInspectorWindow)
        {
            if (PerformPreconditionChecks(existingInspectorWindow))
            {
                var SelectInvoiceWindow = new SelectInvoiceWindow(existingInspectorWindow.MailItem);
                SelectInvoiceWindow.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;
                SelectInvoiceWindow.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                SelectInvoiceWindow.SelectedView = existingInspectorWindow.SelectedView;
                SelectInvoiceWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                var result = SelectInvoiceWindow.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    try
                    {
                        existingInspectorWindow.MailItem.Send();
                    }
                    catch (System.Exception e)
                    {
                        var w = new ExceptionWindow(Properties.Resources.UnexpectedMailError, e);
                        w.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Opens SaveWindow in create-contact mode. Any exception on the way is shown in an
        /// exception window rather than thrown back to Office.
        /// </summary>
        public void CreateContact_Button_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                {
                    OptionallyShowPortalSelectionAndSetProperties(true, true);
                }

                if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
                {
                    OutlookInspector existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
                    SaveWindow w = null;
                    if (existingInspectorWindow != null)
                    {
                        w = new SaveWindow(existingInspectorWindow.MailItem);
                    }
                    else
                    {
                        // Without an inspector the first explorer mail is used; GetEnabled only
                        // enables this button when exactly one is selected.
                        w = new SaveWindow(Globals.ThisAddIn.SelectedExplorerMailItems.First());
                    }

                    w.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                    w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                    w.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
                    w.WindowNavigationAction = SaveWindow.NavigationAction.CreateContact;
                    w.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;
                    w.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                var w = new ExceptionWindow(ex.Message, ex);
                w.Show();
            }
        }

        /// <summary>
        /// Checks recipients, subject and body of the window's mail, creates a contact through
        /// SaveWindow, then sends the mail on OK. Each failed check shows its message and stops.
        /// </summary>
        public void CreateContactAndSend_Button_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                existingInspectorWindow.MailItem.Recipients.Add("FakeWelreroRecipient");
                // Outlook collections are 1-based, so index Count is the recipient added on the
                // line before; after the pair the recipient list is as it was.
                existingInspectorWindow.MailItem.Recipients.Remove(existingInspectorWindow.MailItem.Recipients.Count);

                // With To, CC and BCC all empty, the else branch shows the no-recipients message.
                if (!string.IsNullOrEmpty(existingInspectorWindow.MailItem.To) || !string.IsNullOrEmpty(existingInspectorWindow.MailItem.CC) ||
                    !string.IsNullOrEmpty(existingInspectorWindow.MailItem.BCC))
                {
                    // ResolveAll returns false when any recipient cannot be resolved; nothing else
                    // runs then.
                    if (!existingInspectorWindow.MailItem.Recipients.ResolveAll())
                    {
                        var w = new ExceptionWindow(Properties.Resources.RecipientError);
                        w.Show();
                        return;
                    }

                    // As in PerformPreconditionChecks, the draft is saved and the subject checked
                    // again before the subject error is shown.
                    if ((string.IsNullOrEmpty(existingInspectorWindow.MailItem.Subject)))
                    {
                        existingInspectorWindow.MailItem.Save();
                    }

                    if (String.IsNullOrEmpty(existingInspectorWindow.MailItem.Subject))
                    {
                        var w = new ExceptionWindow(Properties.Resources.sendListServer_SubjectError);
                        w.Show();
                        return;
                    }
                    else
                    {
                        var originalSubject = existingInspectorWindow.MailItem.Subject;
                        if (!BelreLor.Properties.Settings.Default.AllowSpecialCharactersInSubjectMail)
                        {
                            existingInspectorWindow.MailItem.Subject = Utils.RemoveInvalidCharactersFromSubject(originalSubject);
                        }
                    }

                    // A mail without an HTML body is refused.
                    if (string.IsNullOrEmpty(existingInspectorWindow.MailItem.HTMLBody))
                    {
                        var w = new ExceptionWindow(Properties.Resources.NoBodyError);
                        w.Show();
                        return;
                    }

                    if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                    {
                        OptionallyShowPortalSelectionAndSetProperties(true, true);
                    }

                    if (Globals.ThisAddIn.SiteCollectionUrlIsKnown && OptionallyShowAdminSelectionAndSetProperties())
                    {
                        SaveWindow w = new SaveWindow(existingInspectorWindow.MailItem);
                        w.AdministrationIdToFilter = Globals.ThisAddIn.SelectedAdministrationId;
                        w.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;
                        w.SelectedPortal = Globals.ThisAddIn.SelectedPortal;
                        w.WindowNavigationAction = SaveWindow.NavigationAction.CreateContactAndSend;
                        w.MultiAdministration = MelviRio.Properties.Settings.Default.MultiAdministration;

                        var result = w.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            try
                            {
                                existingInspectorWindow.MailItem.Send();
                            }
                            catch (System.Exception e)
                            {
                                var ew = new ExceptionWindow(Properties.Resources.UnexpectedMailError, e);
                                ew.Show();
                            }
                        }
                    }
                }
                else
                {
                    var w = new ExceptionWindow(Properties.Resources.NoRecipientsDefined);
                    w.Show();
                }
            }
        }

        /// <summary>
        /// Lets the user choose the administration, only when administration filtering is on.
        /// </summary>
        public void SetAdministrationButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (Globals.ThisAddIn.AdministrationFiltering)
            {
                if (!Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                {
                    OptionallyShowPortalSelectionAndSetProperties(true, true);
                }


                // No administration test here, because this handler is the one that sets it.
                if (Globals.ThisAddIn.SiteCollectionUrlIsKnown)
                {
                    var administrationWindow = new AdministrationWindow();
                    administrationWindow.SiteCollectionUrl = Globals.ThisAddIn.SiteCollectionUrl;

                    var result = administrationWindow.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        // Name, ID and subject dossier URI are replaced together so they always
                        // describe the same administration.
                        Globals.ThisAddIn.SelectedAdministrationId = administrationWindow.SelectedAdministrationId;
                        Globals.ThisAddIn.SelectedAdministrationName = administrationWindow.SelectedAdministrationName;
                        Globals.ThisAddIn.SelectedAdministrationSubjectDossierUri = administrationWindow.SelectedAdministrationSubjectDossierUri;
                    }

                    // Both value labels are refreshed, even after a cancelled dialog.
                    ribbon.InvalidateControl("selectedAdminValueLabel");
                    ribbon.InvalidateControl("selectedAdminValueLabelInTab");
                }
            }
        }

        /// <summary>
        /// Changes the portal and resets everything bound to the old one.
        /// </summary>
        public void SetPortalButton_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var w = new SelectPortalWindow();
            w.ShowDialog();
            // Only a changed portal triggers the reset; closing the window without a change does
            // nothing.
            if (w.PortalSelectionChanged)
            {
                //reset administrationid
                Globals.ThisAddIn.SelectedAdministrationId = Guid.Empty;
                // The administration ID is cleared first because it belongs to the old portal.
                Globals.ThisAddIn.SelectedPortal = w.SelectedPortal;
                // false skips a second portal window; the call reloads the site collection URL and
                // administration for the new portal, with error messages on.
                OptionallyShowPortalSelectionAndSetProperties(false, true);
                // Inspectors holding choices made against the old portal are reset.
                Globals.ThisAddIn.ResetInspectors();
            }
        }

        #endregion

        #region Dropdownlist
        /// <summary>
        /// Item count for the list dropdown, one per selected list name; 0 without an inspector.
        /// </summary>
        public Int32 SelectedListDropDown_getItemCount(Microsoft.Office.Core.IRibbonControl control)
        {
            int returnValue = 0;
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                returnValue = existingInspectorWindow.SelectedDistributionListsNames.Count();
            }

            return returnValue;
        }

        public String SelectedListDropDown_getItemLabel(Microsoft.Office.Core.IRibbonControl control, Int32 index)
        {
            string returnValue = string.Empty;
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                // index comes from Office and runs from 0 to the count returned above.
                returnValue = existingInspectorWindow.SelectedDistributionListsNames[index];
            }

            return returnValue;
        }

        /// <summary>
        /// The dropdown always starts on its first entry; it only displays the lists.
        /// </summary>
        public int SelectedListDropDown_GetSelectedItemIndex(Microsoft.Office.Core.IRibbonControl control)
        {
            return 0;
        }

        /// <summary>
        /// The fields dropdown mirrors WccFields, which the view and selection handlers fill.
        /// </summary>
        public Int32 WccFieldsDropDown_getItemCount(IRibbonControl control)
        {
            int returnValue = 0;
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                returnValue = existingInspectorWindow.WccFields.Count();
            }

            return returnValue;
        }

        public String WccFieldsDropDown_getItemLabel(IRibbonControl control, Int32 index)
        {
            string returnValue = string.Empty;
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                returnValue = existingInspectorWindow.WccFields[index];
            }

            return returnValue;
        }
        
        /// <summary>
        /// Remembers the picked field for AddWccFieldButton_Click; index is 0-based into WccFields.
        /// </summary>
        public void WccFieldsDropDown_SelectionChanged(IRibbonControl control, string controlid, Int32 index)
        {
            var existingInspectorWindow = Globals.ThisAddIn.FindOutlookInspector(control);
            if (existingInspectorWindow != null)
            {
                existingInspectorWindow.SelectedWccField = existingInspectorWindow.WccFields[index]; 
            }
        }

        #endregion

        /// <summary>
        /// Refreshes every control. The null check lets it run before Office has called
        /// Ribbon_Load.
        /// </summary>
        public void InvalidateRibbon()
        {
            if (this.ribbon != null)
            {
                this.ribbon.Invalidate();
            }
        }

        /// <summary>
        /// Refreshes only the four controls whose enabled state is read from the explorer
        /// selection.
        /// </summary>
        public void Invalidate_ExplorerChange()
        {
            if (this.ribbon != null)
            {
                this.ribbon.InvalidateControl("saveButtonFromAdminGroup");
                this.ribbon.InvalidateControl("saveAsMessageButtonFromAdminGroup");
                this.ribbon.InvalidateControl("saveButton");
                this.ribbon.InvalidateControl("createContactButton");
            }
        }

        /// <summary>
        /// Read the resource text
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        protected static string GetResourceText(string resourceName)
        {
            // Manifest resource names are listed and compared case-insensitively, so the XML is
            // found whatever case the name is written in.
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The stream and reader are disposed once the text is read.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            // Returned when no embedded resource matches.
            return null;
        }

        /// <summary>
        /// Runs the shared portal selection in Utils, which writes the administration ID and site
        /// collection URL back through the two setters. The boolean result is passed through
        /// unchanged.
        /// </summary>
        public bool OptionallyShowPortalSelectionAndSetProperties(bool showPortalSelectionWindow, bool showErrorMessage)
        {
            // Settings loading in a thread is turned off for the duration of the call and turned
            // back on after it.
            Globals.ThisAddIn.LoadSettingsInThread = false;
            var returnvalue = Utils.OptionallyShowPortalSelection(showPortalSelectionWindow,
                 showErrorMessage,
                 manageCommonSettings,
                 value => Globals.ThisAddIn.SelectedAdministrationId = value,
                 value => Globals.ThisAddIn.SiteCollectionUrl = value);
            Globals.ThisAddIn.LoadSettingsInThread = true;
            return returnvalue;
        }

        /// <summary>
        /// Returns whether an administration is usable; every server action above checks this after
        /// the URL. Utils writes ID, name and dossier URI back through the setters.
        /// </summary>
        public bool OptionallyShowAdminSelectionAndSetProperties()
        {
            return Utils.OptionallyShowAdminSelection(Globals.ThisAddIn.AdministrationFiltering,
                Globals.ThisAddIn.SelectedAdministrationId,
                value => Globals.ThisAddIn.SelectedAdministrationId = value,
                value => Globals.ThisAddIn.SelectedAdministrationName = value,
                value => Globals.ThisAddIn.SelectedAdministrationSubjectDossierUri = value,
                Globals.ThisAddIn.SiteCollectionUrl);
        }

        /// <summary>
        /// check if outlook has been updated since the last start of WCC
        /// </summary>
        private void CheckOutlookUpdate()
        {
            // The flag is cleared and saved, so the upgrade runs only once per detected update.
            if (MelviRio.Properties.Settings.Default.OutlookUpdateOccured)
            {
                // Upgrade copies settings from the previous application version into the current
                // one before the flag is cleared.
                MelviRio.Properties.Settings.Default.Upgrade();
                MelviRio.Properties.Settings.Default.OutlookUpdateOccured = false;
                MelviRio.Properties.Settings.Default.Save();

                #region update the settings of the common settings
                // The BelreLor common settings are upgraded and saved too, so both setting stores
                // move to the new version together.
                BelreLor.Properties.Settings.Default.Upgrade();
                BelreLor.Properties.Settings.Default.Save();
                #endregion
            }
        }
    }
}
