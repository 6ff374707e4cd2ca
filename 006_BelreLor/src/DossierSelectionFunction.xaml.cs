/*
 * Backs a WPF page where the user picks the dossiers that an Outlook mail, several mails, a Word
 * document or an Excel workbook are saved to, along with the file name and save options. The
 * constructor that ran sets the mode, and later code branches on which of Mailitem, MailItems,
 * ActiveDocument and Workbook is non-null. On first load, worker threads gather credentials and a
 * cookie; InitGui then fills the portals and either the mail addresses or the distribution
 * parties, with results coming back through the Dispatcher. Selection handlers keep flags and
 * errorCount in step with the Next button, whose handler builds SaveDestinations and navigates to
 * the next page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for DossierSelectionFunction.xaml
    /// </summary>
    public partial class DossierSelectionFunction
    {


        #region "Private fields"

        /// <summary>
        /// The save-action radio buttons set this value in SaveActionChanged.
        /// SaveWithoutAttachments becomes SkipAttachments on the SaveMail page. SaveAttachmentsOnly
        /// makes NextButton_Click go straight to the SaveMailAttachments page instead of running
        /// the file-name check.
        /// </summary>
        private enum SaveAction{
            SaveAll,
            SaveWithoutAttachments,
            SaveAttachmentsOnly
        }



        /// <summary>
        /// Guid.Empty means no administration filter. In that case the dossier query leaves out the
        /// administration clause, InitGui collapses the administration row, and the portal list is
        /// built from known portals instead of AdministrationSubjectDossierUris.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
        /// <summary>
        /// Backing field for AdministrationNameToFilter, whose setter also shows or hides the
        /// administration row.
        /// </summary>
        private string _administrationNameToFilter = "";
        /// <summary>
        /// EnableNextButton, ShowNavigateFileEditPageCheckBox and DetermineSaveDestinations read
        /// these selection flags. isPortalComboUpdated makes PortalComboBox_SelectionChanged skip
        /// the one nested event raised when it reselects index 0 itself. isPageInitialized keeps
        /// the Loaded handler from running the setup twice.
        /// </summary>
        private bool subjectDossierSelected = false, allRelationDossiersSelected = false,
            isPortalComboUpdated = false, isPageInitialized = false;

        /// <summary>
        /// Portal URL last chosen in the portal combo, or the single administration URI.
        /// EmailComboBox_SelectionChanged does nothing until this is set, and it is passed to the
        /// next page as SelectedPortal.
        /// </summary>
        private string userSelectedPortal;
        /// <summary>
        /// Party ids that have a dossier. The LoadPartiesAndDistributionlist worker thread writes
        /// it and the UI thread reads it in DetermineSaveDestinations and CheckIfFileNameExists. It
        /// stays null unless a mail item with at least one distribution list id was given.
        /// </summary>
        private List<Guid> partiesWithDossier;
        /// <summary>
        /// Only ever 0 or 1. OnTextBoxError sets it from the file-name box's validation state, and
        /// the dossier and address selection handlers reset it to 0. Any non-zero value keeps the
        /// Next button disabled.
        /// </summary>
        private int errorCount;
        /// <summary>
        /// Distinct sender and recipient addresses collected on the worker thread in
        /// InitEmailAddressesComboBox. They are sorted there and turned into combo items on the UI
        /// thread after the loop ends.
        /// </summary>
        private ArrayList addresses;
        /// <summary>
        /// Extension chosen for a Word or Excel save, stored without the dot. InitExtensions and
        /// ExtensionsComboBox_SelectionChanged set it, and it is handed to the SaveMail page.
        /// </summary>
        private string extension;
        /// <summary>
        /// Set only by the Word constructor. Like MailFromExport, it hides the address and relation
        /// selectors and loads distribution parties instead. It also ties the save-to-all checkbox
        /// to a subject dossier being chosen.
        /// </summary>
        private bool performDistribution;
        /// <summary>
        /// Holds the known portals list and the RecentPortal setting. Every constructor creates it
        /// because the credentials thread and InitPortalsCombobox read it before any user action.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;
        private SaveMailAttachments saveMailAttachmentsPF;
        /// <summary>
        /// Holds the most recent error dialog. ShowException opens each dialog modally, so the
        /// calling code waits until the user closes it.
        /// </summary>
        private ExceptionWindow exceptionWindow;
        /// <summary>
        /// Saving the whole mail is the starting choice until a radio button changes it.
        /// </summary>
        private SaveAction saveAction = SaveAction.SaveAll;

        // Threads
        private System.Threading.Thread checkFileNamesThread, initEmailAddressesThread,
            loadPartiesThread, checkCollectionUrlThread;
        #endregion



        /// <summary>
        /// Single-mail entry point, and the only constructor that takes sendMail. When SendMail is
        /// true, a file-name check that finds no clash closes the host window with DialogResult
        /// true instead of navigating. InitializeComponent must run first, because the
        /// AdministrationNameToFilter setter and the ItemSelected reset touch controls it creates.
        /// </summary>
        public DossierSelectionFunction(Microsoft.Office.Interop.Outlook.MailItem item, Guid administrationIdToFilter,
            string administrationNameToFilter, string administrationSubjectDossier, string siteCollectionUrl,
            bool mailFromExport, Dictionary<string, Object> selectedChannel, List<Guid> distributionListIds, bool sendMail)
        {
            InitializeComponent();
            this.Mailitem = item;
            this.MailFromExport = mailFromExport;
            this.AdministrationIdToFilter = administrationIdToFilter;
            this.AdministrationNameToFilter = administrationNameToFilter;
            // The semicolon-separated URI list is parsed once here. InitPortalsCombobox later uses
            // its count to decide whether the user gets a portal choice at all.
            this.AdministrationSubjectDossierUris = FillSubjectDossierUri(administrationSubjectDossier);
            this.SiteCollectionUrl = siteCollectionUrl;
            this.SelectedChannel = selectedChannel;
            this.DistributionListIds = distributionListIds;
            this.SendMail = sendMail;

            // The page starts with nothing selected, so the Next button stays disabled until a
            // dossier or the save-to-all option is picked.
            this.subjectDossierSelected = false;
            this.relationDossierSelector.ItemSelected = false;
            this.allRelationDossiersSelected = false;
            this.isPortalComboUpdated = false;

            // Created in every constructor, since the credentials thread started on Loaded already
            // reads known portals from it.
            manageCommonSettings = new ManageCommonSettings();
        }

        /// <summary>
        /// Entry point for several mails at once, with MailFromExport forced to false. With
        /// MailItems set, the file name is hidden, validation errors never block Next, and
        /// NextButton_Click always hands the mails to SaveMailAttachments.
        /// </summary>
        public DossierSelectionFunction(Microsoft.Office.Interop.Outlook.MailItem[] items, Guid administrationIdToFilter,
            string administrationNameToFilter, string administrationSubjectDossier, string siteCollectionUrl,
            Dictionary<string, Object> selectedChannel)
        {
            InitializeComponent();
            this.MailItems = items;
            this.MailFromExport = false;
            this.AdministrationIdToFilter = administrationIdToFilter;
            this.AdministrationNameToFilter = administrationNameToFilter;
            this.AdministrationSubjectDossierUris = FillSubjectDossierUri(administrationSubjectDossier);
            this.SiteCollectionUrl = siteCollectionUrl;
            this.SelectedChannel = selectedChannel;

            this.subjectDossierSelected = false;
            this.relationDossierSelector.ItemSelected = false;
            this.allRelationDossiersSelected = false;
            this.isPortalComboUpdated = false;

            manageCommonSettings = new ManageCommonSettings();
        }

        /// <summary>
        /// Word entry point. isDistribution switches on the distribution layout in InitGui, which
        /// then loads parties from DistributionListIds. The extension picker offers docx, doc, pdf,
        /// xps and txt here.
        /// </summary>
        public DossierSelectionFunction(Microsoft.Office.Interop.Word.Document activeDocument, Guid administrationIdToFilter,
            string administrationNameToFilter, string administrationSubjectDossier, string siteCollectionUrl,
            bool isDistribution, List<Guid> distributionListIds)
        {
            InitializeComponent();
            this.ActiveDocument = activeDocument;
            this.AdministrationIdToFilter = administrationIdToFilter;
            this.AdministrationNameToFilter = administrationNameToFilter;
            this.AdministrationSubjectDossierUris = FillSubjectDossierUri(administrationSubjectDossier);
            this.SiteCollectionUrl = siteCollectionUrl;

            this.subjectDossierSelected = false;
            this.relationDossierSelector.ItemSelected = false;
            this.allRelationDossiersSelected = false;
            this.isPortalComboUpdated = false;

            // Kept so InitGui can show the register option and load the distribution parties for
            // this document.
            this.performDistribution = isDistribution;
            this.DistributionListIds = distributionListIds;

            manageCommonSettings = new ManageCommonSettings();
        }

        /// <summary>
        /// Excel entry point, with no distribution or send options. The extension picker offers
        /// xlsx, xls, txt and csv here.
        /// </summary>
        public DossierSelectionFunction(Microsoft.Office.Interop.Excel.Workbook workBook, Guid administrationIdToFilter,
            string administrationNameToFilter, string administrationSubjectDossier, string siteCollectionUrl)
        {
            InitializeComponent();
            this.Workbook = workBook;
            this.AdministrationIdToFilter = administrationIdToFilter;
            this.AdministrationNameToFilter = administrationNameToFilter;
            this.AdministrationSubjectDossierUris = FillSubjectDossierUri(administrationSubjectDossier);
            this.SiteCollectionUrl = siteCollectionUrl;

            this.subjectDossierSelected = false;
            this.relationDossierSelector.ItemSelected = false;
            this.allRelationDossiersSelected = false;
            this.isPortalComboUpdated = false;

            this.manageCommonSettings = new ManageCommonSettings();
        }
        #region "Public methods"
        /// <summary>
        /// Stops every worker thread this page may have started, plus the relation dossier
        /// selector's own thread. A thread is skipped when it was never created or has already
        /// finished. Each worker catches ThreadAbortException and treats it as the dialog being
        /// closed.
        /// </summary>
        internal void AbortThreads()
        {
            if (initEmailAddressesThread != null && initEmailAddressesThread.IsAlive)
            {
                initEmailAddressesThread.Abort();
            }

            if (loadPartiesThread != null && loadPartiesThread.IsAlive)
            {
                loadPartiesThread.Abort();
            }

            if (checkFileNamesThread != null && checkFileNamesThread.IsAlive)
            {
                checkFileNamesThread.Abort();
            }

            // The relation selector runs its own loading thread, so it is asked to stop that
            // thread itself.
            this.relationDossierSelector.AbortThread();

            if (checkCollectionUrlThread != null && checkCollectionUrlThread.IsAlive)
            {
                this.checkCollectionUrlThread.Abort();
            }
        }
        #endregion
        #region "Private methods"

        /// <summary>
        /// Builds the right-click menu for a portal combo item, holding a single remove-portal
        /// entry. The menu's Name encodes the item's position as "item" plus the index, for example
        /// item2. ContextMenu_Combo_RemovePortal_Click parses that index back, which is why every
        /// reorder of the combo renames these menus.
        /// </summary>
        private ContextMenu AddPortalsContextmenu(int index)
        {
            ContextMenu cmMenu = new ContextMenu();
            MenuItem cmMenuItem = new MenuItem();
            cmMenuItem.Header = Properties.Resources.RemovePortal;
            cmMenuItem.Click += new RoutedEventHandler(ContextMenu_Combo_RemovePortal_Click);
            cmMenu.Items.Add(cmMenuItem);
            cmMenu.Name = "item" + index.ToString();
            return cmMenu;
        }

        /// <summary>
        /// Rebuilds SaveDestinations from scratch in a fixed order: the chosen subject dossier,
        /// then the chosen relation dossier, then one dossier per party in partiesWithDossier when
        /// save-to-all is checked. Relation and party entries that resolve to null are skipped. The
        /// list can therefore hold fewer entries than the ticked options suggest, or none.
        /// </summary>
        private void DetermineSaveDestinations()
        {
            this.SaveDestinations.Clear();

            if (subjectDossierSelected)
            {
                // The subject entry is copied field by field from the selector's current selection
                // and marked IsSubjectDossier. Party dossiers from LoadDossierDetail are marked
                // IsRelationDossier instead.
                SaveDestinations.Add(new DossierDetail(){
                    Name = subjectDossierSelector.SelectedDossier.Name,
                    Path = subjectDossierSelector.SelectedDossier.Path,
                    DossierId = subjectDossierSelector.SelectedDossier.DossierId,
                    DocumentLibraryId = subjectDossierSelector.SelectedDossier.DocumentLibraryId,
                    Dossierpath = subjectDossierSelector.SelectedDossier.DossierPath,
                    IsSubjectDossier = true
                });
            }
            if (relationDossierSelector.ItemSelected)
            {
                // The selector builds the detail for its own current selection and may return
                // null. A null result adds nothing.
                DossierDetail dd = relationDossierSelector.DetermineSelectedRelationDossierDetail();
                if (dd != null)
                {
                    SaveDestinations.Add(dd);
                }
            }
            if (allRelationDossiersSelected)
            {
                // This runs one synchronous service query per party. Because the caller is the
                // Next button's click handler, the whole list is fetched on the UI thread before
                // the handler continues.
                partiesWithDossier.ForEach((Guid partyId) =>
                {
                    DossierDetail dd = LoadDossierDetail(partyId);
                    if (dd != null)
                    {
                        SaveDestinations.Add(dd);
                    }
                });
            }
        }

        /// <summary>
        /// Looks up the first Dossier business object whose associated party has the given id, also
        /// requiring the administration id when AdministrationIdToFilter is set. It returns null
        /// when nothing matches, when the query throws (the error is only logged), or when the
        /// dossier has no DocumentLibraryUrl. Otherwise Path and Dossierpath are both
        /// SiteCollectionUrl with that relative library URL appended.
        /// </summary>
        private DossierDetail LoadDossierDetail(Guid partyId)
        {
            DossierDetail retVal = null;
            Dictionary<string, Object>[] businessObjects = null;
            Dictionary<string, Object> businessObject = null;

            try
            {
                using (WebClient wc = new WebClient(SiteCollectionUrl, true))
                {
                    // With a filter, the query is an And of two Is comparisons: party id and
                    // administration id. Without a filter, only the party comparison is sent. Both
                    // ids are written into the query text as Guid strings.
                    if (!AdministrationIdToFilter.Equals(Guid.Empty))
                    {
                        businessObjects = wc.CoreService.FetchBusinesObjectData("Dossier", @"<?xml version=""1.0"" encoding=""utf-16""?>
						<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.Dossier, TalvoLix.Application.BusinessObjects"" QueryLocation=""DataStore"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
						  <LogicalExpression Operator=""And"">
							<LeftHandSide>
							  <CompareRelationExpression Operator=""Is"">
								<LeftHandSide>
								  <CriterionExpression Member=""Id"">
									<BaseExpression>
									  <CriterionExpression Member=""AssociatedParty"" />
									</BaseExpression>
								  </CriterionExpression>
								</LeftHandSide>
								<RightHandSide>
								  <ConstantExpression Type=""System.Guid"" Value=""" + partyId.ToString() + @""" />
								</RightHandSide>
							  </CompareRelationExpression>
							</LeftHandSide>
							<RightHandSide>
							  <CompareRelationExpression Operator=""Is"">
								<LeftHandSide>
								  <CriterionExpression Member=""Id"">
									<BaseExpression>
									  <CriterionExpression Member=""Administration"" />
									</BaseExpression>
								  </CriterionExpression>
								</LeftHandSide>
								<RightHandSide>
								  <ConstantExpression Type=""System.Guid"" Value=""" + AdministrationIdToFilter.ToString() + @""" />
								</RightHandSide>
							  </CompareRelationExpression>
							</RightHandSide>
						  </LogicalExpression>
						</Query>", false, default(Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod));
                    }
                    else
                    {
                        businessObjects = wc.CoreService.FetchBusinesObjectData("Dossier", @"<?xml version=""1.0"" encoding=""utf-16""?>
						<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.Dossier, TalvoLix.Application.BusinessObjects"" QueryLocation=""DataStore"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
							<CompareRelationExpression Operator=""Is"">
								<LeftHandSide>
									<CriterionExpression Member=""Id"">
										<BaseExpression>
											<CriterionExpression Member=""AssociatedParty"" />
										</BaseExpression>
									</CriterionExpression>
								</LeftHandSide>
								<RightHandSide>
									<ConstantExpression Type=""System.Guid"" Value=""" + partyId.ToString() + @""" />
								</RightHandSide>
							</CompareRelationExpression>
						</Query>", false, default(Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod));
                    }
                    // When a query returns several dossiers, only the first is used. An empty
                    // result leaves businessObject null, so the method returns null.
                    if (businessObjects.Length > 0)
                    {
                        businessObject = businessObjects[0];
                    }
                }
            }
            catch (Exception ex2)
            {
				Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "DossierSelectionFunction", "CheckIfFileNameExists-2: " + Properties.Resources.ErrorLoadingDossier, ex2);
            }
            // The Id, Name and DocumentLibraryId keys must also be present, because a Dictionary
            // indexer throws for a missing key. Id and DocumentLibraryId are unboxed as Guid.
            if (businessObject != null && businessObject["DocumentLibraryUrl"] != null)
            {
                retVal = new DossierDetail()
                {
                    DossierId = (Guid)businessObject["Id"],
                    Name = businessObject["Name"].ToString(),
                    Path = SiteCollectionUrl + businessObject["DocumentLibraryUrl"].ToString(),
                    DocumentLibraryId = (Guid)businessObject["DocumentLibraryId"],
                    IsRelationDossier = true,
                    Dossierpath = SiteCollectionUrl + businessObject["DocumentLibraryUrl"].ToString()
                };
            }
            return retVal;
        }

        /// <summary>
        /// Treats a tree item as a dossier when its header StackPanel holds an Image whose source
        /// string contains doclib.gif. The loop stops at the first such image. A null item yields
        /// false, and a header that is not a StackPanel makes the cast throw.
        /// </summary>
        private bool TreeViewItemIsDossier(TreeViewItem tvi)
        {
            bool retval = false;

            if (tvi != null)
            {
                foreach (var item in ((StackPanel)tvi.Header).Children)
                {
                    if (item is Image)
                    {
                        var img = ((Image)item);
                        retval = img.Source.ToString().Contains("doclib.gif");
                        if (retval)
                        {
                            break;
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Checks on a worker thread whether the file name already exists in any save destination,
        /// then either marks the name invalid or moves on. The text is read on the UI thread before
        /// the thread starts, because WPF controls may only be used from the thread that owns them.
        /// While the check runs, the loading image shows and Next is disabled; only the error path
        /// enables it again.
        /// </summary>
        private void CheckIfFileNameExists()
        {
            var onFinished = new System.Action<bool>((bool fileFound) =>
            {
                this.nextLoadingImg.Visibility = Visibility.Hidden;
                // On a clash, FileNameValidationRule is run against the box. If it fails, the Text
                // binding is marked invalid, so the error appears on the box without any text
                // change.
                if (fileFound)
                {
                    FileNameValidationRule fnvr = new FileNameValidationRule();
                    System.Windows.Controls.ValidationResult vr = fnvr.Validate(this.filenameTextBox, null);
                    if (!vr.IsValid)
                    {
                        System.Windows.Data.BindingExpression expression = System.Windows.Data.BindingOperations.GetBindingExpression(this.filenameTextBox, System.Windows.Controls.TextBox.TextProperty);
                        System.Windows.Controls.Validation.MarkInvalid(expression, new System.Windows.Controls.ValidationError(fnvr, expression, vr.ErrorContent, null));
                    }
                }
                else
                {
                    // No clash: unless SendMail is set, a SaveMail page receives all collected
                    // state and becomes the navigation target. With SendMail, the host window
                    // closes with DialogResult true.
                    if (!this.SendMail)
                    {
                        SaveMail saveMailPage = new SaveMail();
                        saveMailPage.SendMail = this.SendMail;
                        saveMailPage.SelectedPortal = this.userSelectedPortal;
                        saveMailPage.SiteCollectionUrl = this.SiteCollectionUrl;
                        saveMailPage.AdministrationIdToFilter = this.AdministrationIdToFilter;
                        saveMailPage.FileName = this.FileName;

                        // Only one source is handed on, checked in the order mail, Word document,
                        // workbook. Only the source its constructor set is non-null.
                        if (this.Mailitem != null)
                        {
                            saveMailPage.Mailitem = this.Mailitem;
                        }
                        else if (this.ActiveDocument != null)
                        {
                            saveMailPage.ActiveDocument = this.ActiveDocument;
                        }
                        else if (this.Workbook != null)
                        {
                            saveMailPage.Workbook = this.Workbook;
                        }

                        saveMailPage.SaveDestinations = this.SaveDestinations;
                        saveMailPage.Extension = this.extension;
                        saveMailPage.Credentials = this.Credentials;
                        saveMailPage.AuthCookie = this.AuthCookie;
                        saveMailPage.MailFromExport = this.MailFromExport;
                        saveMailPage.SelectedChannel = this.SelectedChannel;
                        saveMailPage.SaveToAllRelationDossiers = this.saveToAllRelationDossiersCheckBox.IsChecked.Value;
                        saveMailPage.DistributionListIds = this.DistributionListIds;
                        saveMailPage.DataSourceLocation = this.DataSourceLocation;
                        saveMailPage.OverruleFilterDenyDuplicateMemberMailing = this.OverruleFilterDenyDuplicateMemberMailing;
                        saveMailPage.IsExplicitCommunicationChannel = this.IsExplicitCommunicationChannel;
                        if (saveMailPage.SaveToAllRelationDossiers)
                        {
                            saveMailPage.PartiesWithDossier = this.partiesWithDossier;
                        }
                        // True only for SaveWithoutAttachments. A single mail with
                        // SaveAttachmentsOnly never reaches this page, because NextButton_Click
                        // routes it to SaveMailAttachments.
                        saveMailPage.SkipAttachments = this.saveAction.Equals(SaveAction.SaveWithoutAttachments);
                        saveMailPage.RegisterDistribution = this.RegisterDistribution;
                        saveMailPage.NavigateToDossier = this.NavigateToDossier;
                        saveMailPage.NavigateToProperties = this.NavigateToProperties;

                        this.NavigationService.Navigate(saveMailPage);
                    }
                    else
                    {
                        Window.GetWindow(this).DialogResult = true;
                        Window.GetWindow(this).Close();
                    }
                }
            });

            // Any exception during the check ends the loop, hides the loading image, shows and
            // logs the error, and re-enables Next through EnableNextButton. EnableNextButton still
            // respects errorCount and the selection flags.
            var onError = new System.Action<string, Exception>((string msg, Exception thrownException) =>
            {
                this.nextLoadingImg.Visibility = Visibility.Hidden;
                ShowException(msg, thrownException);
                this.EnableNextButton();
                Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "NextButton_Click-CheckIfFileNameExists-exception:" + msg, null);
            });

            this.nextLoadingImg.Visibility = Visibility.Visible;

            // Disabling the next button
            this.nextButton.IsEnabled = false;

            string filename = this.filenameTextBox.Text;

            // The loop stops at the first destination that already holds the name. For example,
            // with three destinations and a clash in the second, the third is never queried.
            System.Threading.ThreadStart go = new System.Threading.ThreadStart(() =>
            {
                bool fileFound = false;
                foreach (DossierDetail dd in SaveDestinations)
                {
                    try
                    {
                        if (Utils.CheckItemExistInListById(this.SiteCollectionUrl, dd.Path, dd.DocumentLibraryId, filename))
                        {
                            fileFound = true;
                            break;
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Dialog closed
                    }
                    catch (System.Exception ex)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                        return;
                    }
                }

                // Dispatcher.Invoke runs onFinished on the UI thread, which the control updates
                // and navigation need. The worker waits until it returns.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, fileFound);
            });

            checkFileNamesThread = new System.Threading.Thread(go);
            checkFileNamesThread.Start();
        }

        /// <summary>
        /// Shows the open-file-properties option only when there is a single target: save-to-all
        /// off, attachments-only not chosen, and exactly one of subject and relation dossier
        /// selected. For example, choosing both a subject and a relation dossier gives two
        /// destinations, so the box stays hidden; a subject dossier alone shows it.
        /// </summary>
        private void ShowNavigateFileEditPageCheckBox()
        {
            this.navigateFileEditPageCheckBox.Visibility = Visibility.Hidden;
            if (!this.allRelationDossiersSelected)
            {
                if (this.saveAtachmentRadioButton.IsChecked == false)
                {
                    if (this.subjectDossierSelected && !this.relationDossierSelector.ItemSelected)
                    {
                        this.navigateFileEditPageCheckBox.Visibility = Visibility.Visible;
                    }
                    else if (!this.subjectDossierSelected && this.relationDossierSelector.ItemSelected)
                    {
                        this.navigateFileEditPageCheckBox.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Next is usable only when there is no file-name validation error and at least one
        /// destination source: a subject dossier, a relation dossier or save-to-all. Every handler
        /// that changes one of these inputs calls this method afterwards.
        /// </summary>
        private void EnableNextButton()
        {
            if (this.errorCount == 0 && (this.subjectDossierSelected || this.relationDossierSelector.ItemSelected ||
                this.allRelationDossiersSelected))
            {
                this.nextButton.IsEnabled = true;
            }
            else
            {
                this.nextButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors the current selections in the summary labels, showing a dash for a side with
        /// nothing selected.
        /// </summary>
        private void SetSelectedDossierLabels()
        {
            if (this.subjectDossierSelected)
            {
                this.selectedSubjectDossier.Content = this.subjectDossierSelector.SelectedDossier.Name;
            }
            else
            {
                this.selectedSubjectDossier.Content = "-";
            }
            if (this.relationDossierSelector.ItemSelected)
            {
                this.selectedRelationDossier.Content = this.relationDossierSelector.SelectedItem;
            }
            else
            {
                this.selectedRelationDossier.Content = "-";
            }
        }

        /// <summary>
        /// Starts the page's setup. On a worker thread it asks for credentials for
        /// SiteCollectionUrl, fetches an authentication cookie with them and records the site as a
        /// known portal, then calls InitGui on the UI thread. Later code that casts Credentials to
        /// NetworkCredential depends on this having finished. Cancelling the credentials prompt
        /// closes the host window.
        /// </summary>
        private void InitCredentialsAndCookie()
        {
            var onFinished = new System.Action(() =>
            {
                try
                {
                    InitGui();
                }
                catch (Exception ex)
                {
                    // If InitGui fails, only the exception's stack trace text is shown.
                    this.ShowException(ex.StackTrace);
                }
            });

            var onCancel = new System.Action(() =>
            {
                this.loadingGrid.Visibility = Visibility.Hidden;
                Window.GetWindow(this).Close();
            });

            var onError = new System.Action<string, Exception>((string msg, Exception thrownException) =>
            {
                this.loadingGrid.Visibility = Visibility.Hidden;
                ShowException(msg, thrownException);
                Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "NextButton_Click-CheckIfFileNameExists-exception:" + msg, null);
            });

            this.loadingGrid.Visibility = Visibility.Visible;

            // The credentials window is created here on the UI thread and handed, together with
            // the Dispatcher, to the worker's GetCredentials call.
            CredentialsWindow cw = new CredentialsWindow();
            System.Threading.ThreadStart go = new System.Threading.ThreadStart(() =>
            {
                try
                {
                    Boolean cancelled;

                    // GetCredentials reports a cancel through its out parameter rather than by
                    // returning null.
                    this.Credentials = CredentialsWindow.GetCredentials(this.SiteCollectionUrl, cw, out cancelled, this.Dispatcher);
                    if (cancelled)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onCancel);
                    }
                    else
                    {
                        using (WebClient wc = new WebClient(this.SiteCollectionUrl, true))
                        {
                            // The cookie request passes the user name and password, so Credentials
                            // must be a NetworkCredential at this point.
                            this.AuthCookie = wc.DocumentManagementService.GetCookieForSite(this.SiteCollectionUrl,
                                ((System.Net.NetworkCredential)this.Credentials).UserName, ((System.Net.NetworkCredential)this.Credentials).Password);

                            // Known portals are compared with the lowercased URL. A site that is
                            // not yet known is added so that it later appears in the portal list.
                            if (!manageCommonSettings.GetKnownPortals().Contains(SiteCollectionUrl.ToLower()))
                            {
                                manageCommonSettings.AddPortalSetting(SiteCollectionUrl, true);
                            }

                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished);
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Dialog closed
                }
                catch (System.Exception ex)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                }
            });

            checkCollectionUrlThread = new System.Threading.Thread(go);
            checkCollectionUrlThread.Start();
        }

        /// <summary>
        /// Builds the page once credentials exist. It binds and validates the file-name box, sets
        /// captions from resources, picks which grids show for the current mode, fills the portal
        /// list, starts loading addresses or distribution parties, derives the initial FileName and
        /// attaches the dossier selector events. Order matters: InitExtensions runs before FileName
        /// is built from the extension combo, and InitPortalsCombobox needs Credentials.
        /// </summary>
        private void InitGui()
        {
            // Text binds to FileName and updates on every keystroke. An illegal-character rule and
            // a length rule are attached, both also checked when the value comes from the source.
            // The length rule is kept in a property because the dossier handlers later feed it the
            // selected paths.
            System.Windows.Data.Binding b = new System.Windows.Data.Binding();
            b.Path = new PropertyPath("FileName");
            b.NotifyOnValidationError = true;
            b.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            IllegalCharacterValidationRule icr = new IllegalCharacterValidationRule();
            icr.ValidatesOnTargetUpdated = true;
            b.ValidationRules.Add(icr);
            this.LengthValidationRule = new LengthValidationRule();
            this.LengthValidationRule.Required = true;
            this.LengthValidationRule.ValidatesOnTargetUpdated = true;
            b.ValidationRules.Add(this.LengthValidationRule);

            filenameTextBox.SetBinding(TextBox.TextProperty, b);
            Validation.AddErrorHandler(filenameTextBox, OnTextBoxError);

            // 128 is the starting limit. UpdateRemainingCharactersCheck lowers it once dossier
            // paths are known.
            this.NumberOfCharacters = 128;

            this.titleLabel.Content = Properties.Resources.DossierSelectionPF_titlelabel;

            this.portalLabel.Content = Properties.Resources.DossierSelectionPF_portalLabel;

            if (this.ActiveDocument == null)
            {
                this.emailLabel.Content = Properties.Resources.DossierSelectionPF_emailLabel;
            }
            else
            {
                this.emailLabel.Content = Properties.Resources.DossierSelectionPF_emailLabelWord;
            }

            this.nextButton.Content = Properties.Resources.NextButton;

            this.saveToAllRelationDossiersCheckBox.Content = Properties.Resources.saveToAllRelationDossierCheckbox;

            this.loadingLabel.Content = Properties.Resources.DLWindow_LoadingLabel;

            this.saveActionTitleLabel.Content = Properties.Resources.DossierSelectionPF_saveActionTitleLabel;
            this.saveAllRadioButton.Content = Properties.Resources.DossierSelectionPF_saveAllRadioButton;
            this.saveWithoutAttachmentRadioButton.Content = Properties.Resources.DossierSelectionPF_saveWithoutAttachmentRadioButton;
            this.saveAtachmentRadioButton.Content = Properties.Resources.DossierSelectionPF_saveAtachmentRadioButton;

            this.extensionLabel.Content = Properties.Resources.DossierSelectionPF_ExtensionLabel;

            this.registerCheckBox.Content = Properties.Resources.DossierSelectionPF_registerDisribution;

            this.navigateDossierCheckBox.Content = Properties.Resources.DossierSelectionPF_navigateDossierCheckBox;
            this.navigateDossierCheckBox.IsChecked = Properties.Settings.Default.DossierSelectionFunction_NavigateDossierDefaultChecked;

            this.navigateFileEditPageCheckBox.Content = Properties.Resources.DossierSelectionPF_navigateFileEditPage;
            this.navigateFileEditPageCheckBox.IsChecked = Properties.Settings.Default.DossierSelectionFunction_NavigateFilePropertiesDefaultChecked;

            this.selectedRelationDossierLabel.Content = Properties.Resources.DossierSelectionFunction_SelectedRelationDossierLabel;
            this.selectedSubjectDossierLabel.Content = Properties.Resources.DossierSelectionFunction_SelectedSubjectDossierLabel;

            // The register-distribution option appears only for exported mails and Word
            // distribution runs.
            if (MailFromExport || this.performDistribution)
            {
                this.registerCheckBox.Visibility = Visibility.Visible;
            }
            else
            {
                this.registerCheckBox.Visibility = Visibility.Collapsed;
            }

            loadingGrid.Visibility = Visibility.Visible;

            // This overrides the visibility the AdministrationNameToFilter setter chose, hiding
            // the administration row whenever no id filter applies.
            if (this.AdministrationIdToFilter.Equals(Guid.Empty))
            {
                this.AdministrationGrid.Visibility = Visibility.Collapsed;
            }
            this.administrationLabel.Content = Properties.Resources.DossierSelectionPF_administrationLabel;
            this.EnableNextButton();
            this.ShowNavigateFileEditPageCheckBox();

            this.emailComboBox.IsEnabled = true;
            // Word and Excel saves show the extension picker instead of the save-action choice.
            // Mail saves hide the picker. The without-attachments and attachments-only options are
            // enabled only for a single, non-export mail that has a file attachment.
            if (this.ActiveDocument != null || this.Workbook != null)
            {
                this.SelectActionGrid.Visibility = Visibility.Collapsed;
                this.ExtensionsGrid.Visibility = Visibility.Visible;
                this.InitExtensions();
            }
            else
            {
                this.ExtensionsGrid.Visibility = Visibility.Collapsed;
                this.saveWithoutAttachmentRadioButton.IsEnabled = this.MailItems == null && MailUtils.HasFileAttachment(this.Mailitem) && !this.MailFromExport;
                this.saveAtachmentRadioButton.IsEnabled = this.MailItems == null && MailUtils.HasFileAttachment(this.Mailitem) && !this.MailFromExport;
            }

            // With several mails, the properties option is hidden and unchecked.
            if (this.MailItems != null)
            {
                this.navigateFileEditPageCheckBox.Visibility = Visibility.Collapsed;
                this.navigateFileEditPageCheckBox.IsChecked = false;
            }

            this.subjectDossierSelector.UseCustomProgressbar = false;
            this.subjectDossierSelector.SetCulture(Properties.Settings.Default.UsedCulture);

            InitPortalsCombobox();

            // Export and distribution saves target the dossiers of a distribution list's parties
            // rather than of mail addresses. The address combo and relation selector are therefore
            // hidden and the party list loads instead. In distribution mode the save-to-all box
            // stays disabled until a subject dossier is chosen.
            if (this.MailFromExport || this.performDistribution)
            {
                this.emailLabel.Visibility = Visibility.Hidden;
                this.emailComboBox.Visibility = Visibility.Hidden;
                this.relationDossierSelector.Visibility = Visibility.Hidden;
                this.selectedRelationDossierLabel.Visibility = Visibility.Hidden;
                this.selectedRelationDossier.Visibility = Visibility.Hidden;

                if (Mailitem != null)
                {
                    this.LoadPartiesAndDistributionlist(Mailitem, null);
                } else
                {
                    this.LoadPartiesAndDistributionlist(null, ActiveDocument);
                }
                
                this.saveToAllRelationDossiersCheckBox.IsEnabled = !this.performDistribution;
            }
            else
            {
                // Otherwise the address combo is filled from the single mail or the mail array.
                // For Word and Excel, null is passed and only the search entry appears.
                this.saveToAllRelationDossiersCheckBox.Visibility = Visibility.Hidden;
                this.saveToAllRelationDossiersLabel.Visibility = Visibility.Hidden;

                Microsoft.Office.Interop.Outlook.MailItem[] mails = null;
                if (this.Mailitem != null)
                {
                    mails = new Microsoft.Office.Interop.Outlook.MailItem[] { this.Mailitem };
                }
                else if (this.MailItems != null)
                {
                    mails = this.MailItems;
                }

                InitEmailAddressesComboBox(mails);
            }

            this.filenameLabel.Content = Properties.Resources.DossierSelectionPF_filenameLabel;

            if (Mailitem != null)
            {
                this.FileName = Utils.GetFileName(Mailitem);
            }
            else if (this.ActiveDocument != null)
            {
                // The name Utils returns is joined to the extension that InitExtensions selected,
                // with a dot between them; for example, report and docx give report.docx.
                this.FileName = Utils.GetFileName(this.ActiveDocument) + "." + this.extensionComboBox.SelectedValue?.ToString();
            }
            else if (this.Workbook != null)
            {
                this.FileName = Utils.GetFileName(this.Workbook) + "." + this.extensionComboBox.SelectedValue?.ToString();
            }

            // Only the single-item modes bind the box to this page. With several mails the box
            // stays hidden.
            if (this.MailItems == null)
            {
                this.filenameTextBox.DataContext = this;
                Validation.AddErrorHandler(this.filenameTextBox, OnTextBoxError);
            }

            // For a single mail the file name shows unless attachments-only is chosen. With
            // several mails it never shows.
            if (Mailitem != null)
            {
                ShowFilenameOption(!saveAction.Equals(SaveAction.SaveAttachmentsOnly));
            }
            else if (this.MailItems != null)
            {
                ShowFilenameOption(false);
            }

            // Both selectors report through these handlers, which keep the flags, labels, length
            // rule and Next button in step. The two selectors share the portal load error handler.
            this.subjectDossierSelector.DossierSelectionChanged += SubjectDossierSelector_DossierSelectionChanged;
            this.subjectDossierSelector.PortalLoadError += DossierSelector_PortalLoadError;
            this.subjectDossierSelector.PortalError += SubjectDossierSelector_PortalError;
            this.subjectDossierSelector.WebSelectionChanged += SubjectDossierSelector_WebSelectionChanged;
            this.relationDossierSelector.DossierSelectionChanged += RelationDossierSelector_DossierSelectionChanged;
            this.relationDossierSelector.SearchPartyBasedOnObjectName = Properties.Settings.Default.SearchPartyBasedOnObjectName;
            this.relationDossierSelector.PortalLoadError += DossierSelector_PortalLoadError;
            // KeepAlive keeps this page instance in the navigation journal, so going back returns
            // to the same selections. The Loaded guard prevents the setup from running a second
            // time.
            this.KeepAlive = true;

            // Shows the vertical scrollbar when ScaleWindow returns true and hides it otherwise.
            this.mainScrollViewer.VerticalScrollBarVisibility = WccWindow.ScaleWindow(this) ?
                ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Fills the portal choice. With an administration filter, the portals are the URIs in
        /// AdministrationSubjectDossierUris: none is an error, one hides the portal row and loads
        /// both selectors directly, and several become combo items. Without a filter, known portals
        /// that share the current portal's site collection are listed, each with a remove menu. In
        /// both list cases, the entry equal to the RecentPortal setting is preselected.
        /// </summary>
        private void InitPortalsCombobox()
        {
            String recentPortal = manageCommonSettings.GetSettingValue("RecentPortal");
            ComboBoxItem cbi;

            if (!AdministrationIdToFilter.Equals(Guid.Empty))
            {
                if (AdministrationSubjectDossierUris.Count() > 0)
                {
                    if (AdministrationSubjectDossierUris.Count() == 1)
                    {
                        // With exactly one URI there is nothing to choose, so the selectors are
                        // pointed at it and loaded immediately. userSelectedPortal is set as well,
                        // which lets address selection proceed.
                        this.SelectPortalsGrid.Visibility = Visibility.Collapsed;

                        subjectDossierSelector.Portal = AdministrationSubjectDossierUris.First().ToString();
                        subjectDossierSelector.AdministrationIdForFiltering = AdministrationIdToFilter.ToString();
                        subjectDossierSelector.SiteCollectionUrl = SiteCollectionUrl;
                        relationDossierSelector.UserId = subjectDossierSelector.UserId = ((System.Net.NetworkCredential)Credentials).UserName;
                        subjectDossierSelector.LoadDossierSelector();

                        relationDossierSelector.AdministrationIdToFilter = this.AdministrationIdToFilter;
                        relationDossierSelector.Portal = AdministrationSubjectDossierUris.First().ToString();
                        relationDossierSelector.SiteCollectionUrl = SiteCollectionUrl;
                        userSelectedPortal = AdministrationSubjectDossierUris.First().ToString();
                    }
                    else
                    {
                        foreach (Uri uri in AdministrationSubjectDossierUris)
                        {
                            cbi = new ComboBoxItem();
                            cbi.Content = uri.ToString();
                            int index = this.portalComboBox.Items.Add(cbi);

                            if (cbi.Content.Equals(recentPortal))
                            {
                                this.portalComboBox.SelectedIndex = index;
                            }
                        }
                    }
                }
                else
                {
                    this.ShowException(Properties.Resources.DossierSelectionPF_AdministrationSubjectDossierUriError);
                }
            }
            else
            {
                // Only an empty combo is filled, so a second call leaves existing entries as they
                // are.
                if (this.portalComboBox.Items.Count == 0)
                {
                    List<string> knownPortals = manageCommonSettings.GetKnownPortals();
                    // SelectedPortal defaults to SiteCollectionUrl in the Loaded handler. The
                    // service is reached at https plus that URL's authority and reports the site
                    // collection the portal belongs to.
                    Uri uri = new Uri(this.SelectedPortal);

                    using (WebClient client = new WebClient("https://" + uri.Authority, true))
                    {
                        string selectedSiteCollection = client.CoreService.GetSiteCollection(this.SelectedPortal);
                        if (!string.IsNullOrEmpty(selectedSiteCollection))
                        {
                            int siteCollectionIndex = 0;
                            for (int i = 0; i < knownPortals.Count; i++)
                            {
                                try
                                {
                                    // A prefix match on the lowercased strings is only a first
                                    // filter. Each candidate is then confirmed by asking the
                                    // service for its own site collection.
                                    if (knownPortals[i] != null && knownPortals[i].ToLower().StartsWith(selectedSiteCollection.ToLower()))
                                    {
                                        uri = new Uri(knownPortals[i]);

                                        if (client.CoreService.GetSiteCollection(knownPortals[i]).ToLower().Equals(selectedSiteCollection.ToLower()))
                                        {
                                            cbi = new ComboBoxItem();
                                            cbi.Content = knownPortals[i];
                                            cbi.ContextMenu = AddPortalsContextmenu(this.portalComboBox.Items.Count);
                                            this.portalComboBox.Items.Add(cbi);

                                            if (cbi.Content.Equals(recentPortal))
                                            {
                                                // siteCollectionIndex counts only the entries added
                                                // in this loop. Since the combo started empty, it
                                                // equals the new item's combo index.
                                                this.portalComboBox.SelectedIndex = siteCollectionIndex;
                                            }
                                            siteCollectionIndex++;
                                        }
                                    }
                                }
                                catch
                                {
                                    // catch (uri) invalid, no preloading of dossierselector needed.
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the address combo once; later calls only hide the loading grid. Sender and
        /// recipient addresses of every mail are gathered on a worker thread, deduplicated, sorted
        /// and listed, followed by an italic Other entry that opens the search window. Without
        /// mails, the list holds only the OtherWord entry.
        /// </summary>
        private void InitEmailAddressesComboBox(Microsoft.Office.Interop.Outlook.MailItem[] mails)
        {

            if (this.emailComboBox.Items.Count == 0)
            {
                if (mails != null && mails.Length > 0)
                {
                    // Retrieve sender email address
                    string senderAddress = "";
                    // The sender address found here is used only to preselect a matching entry.
                    // Exchange senders are resolved to the first mail's primary SMTP address. For
                    // other sender types it is taken only when there is exactly one mail, so in
                    // that case a multi-mail list starts with nothing selected.
                    if (mails[0].SenderEmailType == "EX")
                    {
                        senderAddress = mails[0].Sender.GetExchangeUser().PrimarySmtpAddress;
                    }
                    else
                    {
                        senderAddress = (mails.Length == 1) ? mails[0].SenderEmailAddress : string.Empty;
                    }

                    this.addresses = new ArrayList();

                    var onFinished = new System.Action(() =>
                    {
                        ComboBoxItem cbi;
                        foreach (string address in addresses)
                        {
                            cbi = new ComboBoxItem();
                            cbi.Content = address;
                            emailComboBox.Items.Add(cbi);

                            if (!string.IsNullOrEmpty(senderAddress))
                            {
                                // The comparison is exact and case-sensitive, so an entry that
                                // differs only in case is not preselected.
                                if (address == senderAddress)
                                {
                                    cbi.IsSelected = true;
                                }
                            }
                        }

                        cbi = new ComboBoxItem();
                        cbi.Content = Properties.Resources.Other;
                        cbi.FontStyle = FontStyles.Italic;
                        emailComboBox.Items.Add(cbi);

                        this.loadingGrid.Visibility = Visibility.Collapsed;
                    });

                    var onError = new System.Action<string, Exception>((string msg, Exception thrownException) =>
                    {
                        ShowException(msg, thrownException);
                    });

                    System.Threading.ThreadStart go = new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            foreach (Microsoft.Office.Interop.Outlook.MailItem mail in mails)
                            {
                                try
                                {
                                    string address = string.Empty;
                                    // For a sent mail with an Exchange sender, a temporary reply
                                    // is created so its first recipient, the original sender, can
                                    // be resolved to an address. The reply is then deleted.
                                    // Recipients[1] is the first entry because Outlook collections
                                    // are 1-based. Unsent mails use the sending account's SMTP
                                    // address when an account is set.
                                    if (mail.Sent)
                                    {
                                        if (mail.SenderEmailType.ToLower() == "ex")
                                        {
                                            Microsoft.Office.Interop.Outlook.MailItem tempMail = mail.Reply();
                                            address = MailUtils.DetermineEmailAddressFromAddressEntry(tempMail.Recipients[1].AddressEntry);
                                            tempMail.Delete();
                                        }
                                        else
                                        {
                                            address = mail.SenderEmailAddress;
                                        }
                                    }
                                    else
                                    {
                                        if (mail.SendUsingAccount != null)
                                        {
                                            address = mail.SendUsingAccount.SmtpAddress;
                                        }
                                        else
                                        {
                                            address = mail.SenderEmailAddress;
                                        }
                                    }

                                    // Empty addresses and addresses already collected are skipped.
                                    // ArrayList.Contains compares strings exactly, so variants
                                    // that differ only in case are kept as separate entries.
                                    if (!string.IsNullOrEmpty(address) && !addresses.Contains(address))
                                    {
                                        addresses.Add(address);
                                    }
                                }
                                catch (System.Threading.ThreadAbortException)
                                {
                                    // thread finished
                                }
                                catch (System.Exception ex)
                                {
                                    Utils.LogMessage(this.SiteCollectionUrl, "", "DossierSelectionFunction", "InitEmailAddressesComboBox: " + Properties.Resources.DossierSelectionFunction_ErrorRetrievingSender, ex);
                                    // A sender failure is logged and shown with the mail's
                                    // subject. Dispatcher.Invoke blocks the worker until the
                                    // dialog closes, and the loop then continues with this mail's
                                    // recipients.
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, Properties.Resources.DossierSelectionFunction_ErrorRetrievingSender + " (" + mail.Subject + ")", ex);
                                }

                                try
                                {
                                    foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mail.Recipients)
                                    {
                                        // Unresolved recipients are resolved first. If the address
                                        // entry yields nothing, the raw Address is used; any
                                        // failure leaves that recipient out.
                                        if (!recipient.Resolved)
                                        {
                                            recipient.Resolve();
                                        }

                                        string recipientAddress = string.Empty;

                                        try
                                        {
                                            recipientAddress = MailUtils.DetermineEmailAddressFromAddressEntry(recipient.AddressEntry);

                                            if (string.IsNullOrEmpty(recipientAddress))
                                            {
                                                recipientAddress = recipient.Address;
                                            }
                                        }
                                        catch
                                        {
                                            recipientAddress = "";
                                        }

                                        if (!string.IsNullOrEmpty(recipientAddress) && !addresses.Contains(recipientAddress))
                                        {
                                            addresses.Add(recipientAddress);
                                        }
                                    }
                                }
                                catch (System.Threading.ThreadAbortException)
                                {
                                    // thread finished
                                }
                                catch (System.Exception ex)
                                {
                                    Utils.LogMessage(this.SiteCollectionUrl, "", "DossierSelectionFunction", "InitEmailAddressesComboBox: " + Properties.Resources.DossierSelectionFunction_ErrorRetrievingReceivers, ex);

                                    // A failure while reading recipients is handled the same way:
                                    // logged, shown with the subject, and the loop moves on to the
                                    // next mail.
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, Properties.Resources.DossierSelectionFunction_ErrorRetrievingReceivers + " (" + mail.Subject + ")", ex);
                                }
                            }

                            // The list is sorted with the default comparer before the UI thread
                            // builds the items, so addresses appear in order with Other always
                            // last.
                            this.addresses.Sort();

                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // thread finished
                        }
                        catch (System.Exception ex)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                        }
                    });

                    this.initEmailAddressesThread = new System.Threading.Thread(go);
                    this.initEmailAddressesThread.Start();
                }
                else
                {
                    // No mails means a Word or Excel save, where the only entry is the OtherWord
                    // search item.
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = Properties.Resources.OtherWord;
                    cbi.FontStyle = FontStyles.Italic;
                    emailComboBox.Items.Add(cbi);

                    this.loadingGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The combo is already filled, for example on a repeated call, so only the loading
                // grid is hidden.
                this.loadingGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes the address, site collection and user name to the relation selector, which does
        /// the loading. Credentials must already be a NetworkCredential.
        /// </summary>
        private void LoadRelationDossiers(string emailAddress)
        {
            this.relationDossierSelector.LoadRelationDossiers(emailAddress, this.SiteCollectionUrl, ((System.Net.NetworkCredential)this.Credentials).UserName);
        }

        /// <summary>
        /// Fetches on a worker thread the ids of the parties that have a dossier in the first
        /// distribution list, for the email channel and the current administration filter. It then
        /// shows either the save-to-all checkbox or a label saying it is unavailable. The lookup
        /// runs only for a mail with at least one distribution list id. Otherwise
        /// partiesWithDossier keeps its value, and the label shows when it is null or empty.
        /// </summary>
        private void LoadPartiesAndDistributionlist(Microsoft.Office.Interop.Outlook.MailItem item, Microsoft.Office.Interop.Word.Document activeDocument)
        {
            var onFinished = new System.Action(() =>
            {
                if (partiesWithDossier != null && partiesWithDossier.Count > 0)
                {
                    this.saveToAllRelationDossiersCheckBox.Visibility = Visibility.Visible;
                    this.saveToAllRelationDossiersLabel.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.saveToAllRelationDossiersCheckBox.Visibility = Visibility.Hidden;
                    this.saveToAllRelationDossiersLabel.Content = Properties.Resources.saveToAllRelationDossierLabel;
                    this.saveToAllRelationDossiersLabel.Visibility = Visibility.Visible;
                }
                this.loadingGrid.Visibility = Visibility.Collapsed;
            });

            var onError = new System.Action<string, Exception>((string msg, Exception thrownException) =>
            {
                this.loadingGrid.Visibility = Visibility.Collapsed;
                ShowException(msg, thrownException);
            });

            this.loadingGrid.Visibility = Visibility.Visible;

            System.Threading.ThreadStart go = new System.Threading.ThreadStart(() =>
            {
                try
                {
                    using (WebClient client = new WebClient(this.SiteCollectionUrl, true))
                    {

                        if (item != null && this.DistributionListIds != null && this.DistributionListIds.Count > 0)
                        {
                            string communicationChannelName = Welrero.CommunicationCentre.StaticResources.EmailCommunicationChannelName;
                            if (communicationChannelName != null)
                            {
                                // Only the first distribution list id is queried. The returned ids
                                // are copied into a new list.
                                this.partiesWithDossier = client.DistributionService.GetPartyIdsFromDistributionlistWithDossier(this.DistributionListIds[0], communicationChannelName, this.AdministrationIdToFilter).ToList<Guid>();
                            }
                            else
                            {
                                // A missing channel name is thrown as an exception, so it reaches
                                // onError and the user sees the resource message.
                                throw new InvalidOperationException(Properties.Resources.EmailCommunicationChannelNotFound);
                            }
                        }

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished);
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Dialog closed
                }
                catch (System.Exception ex)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                }
            });

            loadPartiesThread = new System.Threading.Thread(go);
            loadPartiesThread.Start();
        }

        /// <summary>
        /// Shorthand for an error dialog that has no exception details.
        /// </summary>
        private void ShowException(String msg)
        {
            ShowException(msg, null);
        }

        /// <summary>
        /// Opens a modal error dialog. Worker threads reach it only through Dispatcher.Invoke, and
        /// every caller blocks until the dialog is closed.
        /// </summary>
        private void ShowException(String msg, Exception exception)
        {
            this.exceptionWindow = new ExceptionWindow(msg, exception);
            this.exceptionWindow.ShowDialog();
        }

        /// <summary>
        /// Shows or hides the name box, its label and its size counter together. Does nothing when
        /// the box is null.
        /// </summary>
        private void ShowFilenameOption(bool show)
        {
            if (filenameTextBox != null)
            {
                if (show)
                {
                    filenameTextBox.Visibility = Visibility.Visible;
                    filenameLabel.Visibility = Visibility.Visible;
                    filenameSizeLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    filenameTextBox.Visibility = Visibility.Hidden;
                    filenameLabel.Visibility = Visibility.Hidden;
                    filenameSizeLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Fills the extension picker for the current Office source and selects the first format,
        /// keeping extension in step. A Word document takes precedence when set; anything else gets
        /// the Excel list.
        /// </summary>
        private void InitExtensions()
        {
            if (this.ActiveDocument != null)
            {
                this.extensionComboBox.Items.Clear();
                this.extensionComboBox.Items.Add("docx");
                this.extensionComboBox.Items.Add("doc");
                this.extensionComboBox.Items.Add("pdf");
                this.extensionComboBox.Items.Add("xps");
                this.extensionComboBox.Items.Add("txt");
                this.extensionComboBox.SelectedItem = "docx";
                this.extension = "docx";
            }
            else
            {
                this.extensionComboBox.Items.Clear();
                this.extensionComboBox.Items.Add("xlsx");
                this.extensionComboBox.Items.Add("xls");
                this.extensionComboBox.Items.Add("txt");
                this.extensionComboBox.Items.Add("csv");
                this.extensionComboBox.SelectedItem = "xlsx";
                this.extension = "xlsx";
            }
        }

        /// <summary>
        /// Derives the name limit from the longest selected dossier path: 260 minus that length
        /// minus one, capped at 128. For example, a longest path of 150 characters gives 260 - 150
        /// - 1 = 109, which is below 128, so 109 applies; a path of 100 gives 159, so the cap of
        /// 128 applies. It then refreshes the counter label and reruns the length rule, marking or
        /// clearing the binding error directly.
        /// </summary>
        private void UpdateRemainingCharactersCheck()
        {
            int pathLength = 0;
            if (this.LengthValidationRule.DossierPaths != null && this.LengthValidationRule.DossierPaths.Count > 0)
            {
                // Sorting by descending length and taking the first gives the longest path. With
                // no paths the length stays 0, which gives 259 and therefore the cap of 128.
                pathLength = this.LengthValidationRule.DossierPaths.OrderByDescending(dp => dp.Length).First().Length;
            }
            int remainingCharacters = 260 - pathLength - 1;

            if (remainingCharacters < 128)
            {
                this.NumberOfCharacters = remainingCharacters;
            }
            else
            {
                this.NumberOfCharacters = 128;
            }

            this.filenameSizeLabel.Content = this.filenameTextBox.Text.Length.ToString() + " / " + this.NumberOfCharacters.ToString();

            System.Windows.Controls.ValidationResult vr = this.LengthValidationRule.Validate(this.filenameTextBox, null);
            System.Windows.Data.BindingExpression expression = System.Windows.Data.BindingOperations.GetBindingExpression(this.filenameTextBox, System.Windows.Controls.TextBox.TextProperty);

            if (!vr.IsValid)
            {
                System.Windows.Controls.Validation.MarkInvalid(expression, new System.Windows.Controls.ValidationError(this.LengthValidationRule, expression, vr.ErrorContent, null));
            }
            else
            {
                System.Windows.Controls.Validation.ClearInvalid(expression);
            }
        }

        /// <summary>
        /// Splits the input on semicolons and keeps only the entries that parse as URIs. For
        /// example, two entries where the second is not a valid URI yield a one-item list. A null
        /// or empty input returns an empty list, and an empty segment from a trailing semicolon
        /// fails to parse and is dropped.
        /// </summary>
        private List<Uri> FillSubjectDossierUri(String dossierUri)
        {
            List<Uri> dossierUris = new List<Uri>();

            if (!String.IsNullOrEmpty(dossierUri))
            {
                dossierUri.Split(new char[] { ';' }).ToList().ForEach((String uriString) =>
                {
                    Uri uri = null;
                    try
                    {
                        uri = new Uri(uriString);
                    }
                    catch
                    {
                        // Null Implementation
                    }
                    if (uri != null)
                    {
                        dossierUris.Add(uri);
                    }
                });
            }

            return dossierUris;
        }
        #endregion
        #region "Public methods"

        /// <summary>
        /// Call this method from the search window to finish the search process.
        /// </summary>
        public void SearchWindowClosed()
        {
            // Clears the address choice so the search entry can be picked again. Reselecting an
            // item that is already selected raises no SelectionChanged.
            this.emailComboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Call this method from the search window to add the new relation dossier
        /// to the combobox.
        /// </summary>
        public void AddRelationDossier(string name, Dictionary<string, object> dossier)

        {
            // Adds the dossier found by the search window to the relation selector and shows any
            // error, then clears the address choice like SearchWindowClosed.
            try
            {
                relationDossierSelector.AddRelationDossier(name, dossier);
            }
            catch (Exception ex)
            {
                ShowException(Properties.Resources.ErrorLoadingDossier, ex);
            }
            this.emailComboBox.SelectedIndex = -1;
        }
        #endregion
        #region "UI stuf"

        /// <summary>
        /// Maps the clicked radio button, by its XAML name, to saveAction; any other name counts as
        /// save all. Attachments-only hides and unchecks the properties option and hides the file
        /// name. The other two choices show both again. The default branch checks for null before
        /// touching the checkbox.
        /// </summary>
        private void SaveActionChanged(object sender, RoutedEventArgs e)
        {
            switch ((sender as System.Windows.Controls.RadioButton).Name){
                case "saveWithoutAttachmentRadioButton":
                    this.saveAction = SaveAction.SaveWithoutAttachments;
                    this.navigateFileEditPageCheckBox.Visibility = Visibility.Visible;
                    break;
                case "saveAtachmentRadioButton":
                    this.saveAction = SaveAction.SaveAttachmentsOnly;
                    this.navigateFileEditPageCheckBox.Visibility = Visibility.Collapsed;
                    this.navigateFileEditPageCheckBox.IsChecked = false;
                    break;
                default:
                    this.saveAction = SaveAction.SaveAll;
                    if (this.navigateFileEditPageCheckBox != null)
                    {
                        this.navigateFileEditPageCheckBox.Visibility = Visibility.Visible;
                    }
                    break;
            }

            ShowFilenameOption(!saveAction.Equals(SaveAction.SaveAttachmentsOnly));
        }

        /// <summary>
        /// Collects SaveDestinations, then routes by source. Word, Excel, and a single mail saved
        /// whole or without attachments go through CheckIfFileNameExists. A single mail with
        /// attachments-only goes straight to SaveMailAttachments. Several mails always go to
        /// SaveMailAttachments, with no file-name check.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DetermineSaveDestinations();

            if (this.ActiveDocument != null || this.Workbook != null)
            {
                CheckIfFileNameExists();
            }
            else if (this.Mailitem != null)
            {
                if (this.saveAction.Equals(SaveAction.SaveAttachmentsOnly))
                {
                    // The attachments page receives no file name, extension, selected channel or
                    // distribution list ids, unlike the SaveMail page.
                    this.saveMailAttachmentsPF = new SaveMailAttachments();
                    this.saveMailAttachmentsPF.SendMail = this.SendMail;
                    this.saveMailAttachmentsPF.SelectedPortal = this.userSelectedPortal;
                    this.saveMailAttachmentsPF.SiteCollectionUrl = this.SiteCollectionUrl;
                    this.saveMailAttachmentsPF.SaveDestinations = this.SaveDestinations;
                    this.saveMailAttachmentsPF.Mailitem = this.Mailitem;
                    this.saveMailAttachmentsPF.Credentials = this.Credentials;
                    this.saveMailAttachmentsPF.AuthCookie = this.AuthCookie;
                    this.saveMailAttachmentsPF.AdministrationIdToFilter = this.AdministrationIdToFilter;
                    this.saveMailAttachmentsPF.MailFromExport = this.MailFromExport;
                    this.saveMailAttachmentsPF.RegisterDistribution = this.RegisterDistribution;
                    this.saveMailAttachmentsPF.NavigateToDossier = this.NavigateToDossier;
                    this.saveMailAttachmentsPF.NavigateToProperties = this.NavigateToProperties;

                    this.NavigationService.Navigate(this.saveMailAttachmentsPF);
                }
                else
                {
                    CheckIfFileNameExists();
                }
            }
            else
            {
                // The multi-mail route hands over the mail array instead of a single mail item.
                this.saveMailAttachmentsPF = new SaveMailAttachments();
                this.saveMailAttachmentsPF.SendMail = this.SendMail;
                this.saveMailAttachmentsPF.SelectedPortal = this.userSelectedPortal;
                this.saveMailAttachmentsPF.SiteCollectionUrl = this.SiteCollectionUrl;
                this.saveMailAttachmentsPF.MailItems = this.MailItems;
                this.saveMailAttachmentsPF.Credentials = this.Credentials;
                this.saveMailAttachmentsPF.AuthCookie = this.AuthCookie;
                this.saveMailAttachmentsPF.AdministrationIdToFilter = this.AdministrationIdToFilter;
                this.saveMailAttachmentsPF.MailFromExport = this.MailFromExport;
                this.saveMailAttachmentsPF.RegisterDistribution = this.RegisterDistribution;
                this.saveMailAttachmentsPF.NavigateToDossier = this.NavigateToDossier;
                this.saveMailAttachmentsPF.NavigateToProperties = this.NavigateToProperties;
                this.saveMailAttachmentsPF.SaveDestinations = this.SaveDestinations;
                this.NavigationService.Navigate(this.saveMailAttachmentsPF);
            }

        }

        /// <summary>
        /// Replaces everything after the last dot with the newly chosen extension. For example,
        /// report.docx has its last dot at index 6, so idx is 7; Remove(7) leaves report. and
        /// inserting pdf gives report.pdf.
        /// </summary>
        private void ExtensionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.filenameTextBox.Text))
            {
                int idx = this.filenameTextBox.Text.LastIndexOf(".") + 1;
                this.filenameTextBox.Text = this.filenameTextBox.Text.Remove(idx).Insert(idx, this.extensionComboBox.SelectedValue.ToString());
            }
            // The field follows the combo even when the box is empty, so the next page always gets
            // the current choice.
            this.extension = this.extensionComboBox.SelectedValue.ToString();
        }

        /// <summary>
        /// Loads both dossier selectors for the chosen portal. A portal chosen below the top is
        /// moved to index 0 and stored first in the settings, and the menus are renumbered.
        /// isPortalComboUpdated is set so that the nested SelectionChanged raised by reselecting
        /// index 0 only clears the flag. The subject selection is reset, the relation selector
        /// reloaded for the chosen address, and RecentPortal updated when it changes.
        /// </summary>
        private void PortalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.portalComboBox.SelectedIndex != -1)
            {
                if (!this.isPortalComboUpdated)
                {
                    try
                    {
                        string url = (this.portalComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                        this.userSelectedPortal = url;

                        if (this.portalComboBox.SelectedIndex != 0)
                        {
                            manageCommonSettings.MakePortalSettingFirst(url, true);

                            ComboBoxItem sender_cbi = this.portalComboBox.SelectedItem as ComboBoxItem;

                            // Removing the selected item drops the selection to -1, which this
                            // handler ignores. The item is then reinserted at the top.
                            this.portalComboBox.Items.RemoveAt(this.portalComboBox.SelectedIndex);
                            this.portalComboBox.Items.Insert(0, sender_cbi);

                            foreach (ComboBoxItem cbiItem in this.portalComboBox.Items)
                            {
                                if (cbiItem.ContextMenu != null)
                                {
                                    // Each menu's name is reset to its item's new position, so a
                                    // later remove click finds the right entry.
                                    cbiItem.ContextMenu.Name = "item" + this.portalComboBox.Items.IndexOf(cbiItem).ToString();
                                }
                            }
                            isPortalComboUpdated = true;
                        }

                        this.portalComboBox.SelectedIndex = 0;

                        // A new portal invalidates the subject choice, so Next and the properties
                        // option are re-evaluated before the selector reloads.
                        this.subjectDossierSelected = false;
                        this.EnableNextButton();
                        this.ShowNavigateFileEditPageCheckBox();

                        subjectDossierSelector.Portal = url;
                        if (!this.AdministrationIdToFilter.Equals(Guid.Empty))
                        {
                            subjectDossierSelector.AdministrationIdForFiltering = this.AdministrationIdToFilter.ToString();
                        }
                        subjectDossierSelector.SiteCollectionUrl = this.SiteCollectionUrl;
                        relationDossierSelector.UserId = subjectDossierSelector.UserId = ((System.Net.NetworkCredential)Credentials).UserName;
                        subjectDossierSelector.LoadDossierSelector();

                        relationDossierSelector.Portal = url;
                        if (!this.AdministrationIdToFilter.Equals(Guid.Empty))
                        {
                            relationDossierSelector.AdministrationIdToFilter = this.AdministrationIdToFilter;
                        }
                        relationDossierSelector.SiteCollectionUrl = this.SiteCollectionUrl;
                        if (this.emailComboBox.SelectedIndex != -1)
                        {
                            string emailaddress = (this.emailComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                            this.LoadRelationDossiers(emailaddress);
                        }

                        string recentPortal = manageCommonSettings.GetSettingValue("RecentPortal");
                        // RecentPortal is left unchanged for the AddPortal entry and when the
                        // portal is already the stored value.
                        if (!userSelectedPortal.Equals(Properties.Resources.AddPortal) && !userSelectedPortal.Equals(recentPortal))
                        {
                            manageCommonSettings.UpdateSettingValue("RecentPortal", (String)(this.portalComboBox.SelectedValue as System.Windows.Controls.ComboBoxItem).Content, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while switching portals is shown with the exception message
                        // and logged, and the selectors keep whatever state they reached.
                        ShowException(String.Format(Properties.Resources.LoadingPortalError, ex.Message));
                        Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "PortalComboBox_SelectionChanged-exception", ex);
                    }
                }
                else
                {
                    isPortalComboUpdated = false;
                }
            }
        }

        /// <summary>
        /// Acts only when an item is selected and a portal is known. The Other entry for mails, or
        /// OtherWord for Word and Excel, opens the search window: a confirmed result is added as a
        /// relation dossier, and a cancel clears the selection so the entry can be picked again.
        /// Any other entry is an address whose relation dossiers are then loaded.
        /// </summary>
        private void EmailComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox box = sender as ComboBox;

            if (box.SelectedIndex != -1 && box.SelectedItem != null && !string.IsNullOrEmpty(this.userSelectedPortal))
            {
                // A pending file-name error is cleared here, as in the dossier selection handlers,
                // before the new selection is applied.
                if (errorCount != 0)
                {
                    errorCount = 0;
                    this.filenameTextBox.Text = this.filenameTextBox.Text;
                }

                string content = (box.SelectedItem as ComboBoxItem).Content.ToString();
                if ((this.ActiveDocument == null && content.Equals(Properties.Resources.Other)) || ((this.ActiveDocument != null || this.Workbook != null) && content.Equals(Properties.Resources.OtherWord)))
                {
                    SearchWindow sw = new SearchWindow();
                    sw.SiteCollectionUrl = this.SiteCollectionUrl;
                    sw.AdministrationIdToFilter = this.AdministrationIdToFilter;

                    bool? result = sw.ShowDialog();
                    if (result.GetValueOrDefault())
                    {
                        Dictionary<string, Object> item = sw.DossierToAdd;
                        if (item != null)
                        {
                            AddRelationDossier(item["Name"].ToString(), sw.DossierToAdd);
                        }
                    }
                    else
                    {
                        box.SelectedIndex = -1;
                    }
                }
                else
                {
                    string emailaddress = (sender as ComboBox).SelectedItem == null ? string.Empty : ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
                    this.LoadRelationDossiers(emailaddress);
                }
            }
        }

        /// <summary>
        /// Finds the combo item from the menu name; for example, item3 minus its four-character
        /// prefix gives index 3. The item is removed, the remaining menus are renumbered to their
        /// new positions, and the portal is deleted from the settings. Any failure is only logged.
        /// </summary>
        private void ContextMenu_Combo_RemovePortal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextMenu cm = ((MenuItem)sender).Parent as ContextMenu;
                int index = Int32.Parse(cm.Name.Remove(0, 4));

                ComboBoxItem cbi = this.portalComboBox.Items[index] as ComboBoxItem;

                if (cbi != null)
                {
                    this.portalComboBox.Items.Remove(cbi);

                    foreach (ComboBoxItem cbiItem in this.portalComboBox.Items)
                    {
                        if (cbiItem.ContextMenu != null)
                        {
                            cbiItem.ContextMenu.Name = "item" + this.portalComboBox.Items.IndexOf(cbiItem).ToString();
                        }
                    }

                    string url = cbi.Content.ToString();
                    manageCommonSettings.RemovePortalSetting(url, true);
                }
            }
            catch (Exception ex)
            {
                Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "ContextMenu_Combo_RemovePortal_Click-exception", ex);
            }
        }

        /// <summary>
        /// An ImageTreeViewItem counts as a non-dossier node, and any other selected item as a
        /// subject dossier. A cleared selection leaves the flag unchanged.
        /// </summary>
        private void SubjectDossiersTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if ((sender as TreeView).SelectedItem != null)
            {
                if ((sender as TreeView).SelectedItem.GetType().Equals(typeof(ImageTreeViewItem)))
                {
                    this.subjectDossierSelected = false;
                }
                else
                {
                    this.subjectDossierSelected = true;
                }
                this.EnableNextButton();
                this.ShowNavigateFileEditPageCheckBox();

                SetSelectedDossierLabels();
            }
        }

        /// <summary>
        /// Syncs the subject flag with the selector. In single-item modes it then swaps the
        /// previous subject path in the length rule for the new dossier's local path and recomputes
        /// the name limit. SelectedSubjectDossierPath records which entry belongs to the subject
        /// side, so the relation side's path stays in place. In distribution mode, save-to-all is
        /// enabled only while a subject dossier is chosen.
        /// </summary>
        private void SubjectDossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            if (errorCount != 0)
            {
                errorCount = 0;
                this.filenameTextBox.Text = this.filenameTextBox.Text;
            }
            if (this.subjectDossierSelector.SelectedDossier != null)
            {
                this.subjectDossierSelected = true;
            }
            else
            {
                this.subjectDossierSelected = false;
            }

            if (this.MailItems == null)
            {
                if (this.LengthValidationRule.DossierPaths == null)
                {
                    this.LengthValidationRule.DossierPaths = new List<string>();
                }
                if (this.LengthValidationRule.DossierPaths.Contains(this.SelectedSubjectDossierPath))
                {
                    this.LengthValidationRule.DossierPaths.Remove(this.SelectedSubjectDossierPath);
                }
                if (this.subjectDossierSelector.SelectedDossier != null && !this.LengthValidationRule.DossierPaths.Contains(this.subjectDossierSelector.SelectedDossier.Path))
                {
                    // LocalPath keeps only the decoded path part of the URL, so scheme and host do
                    // not count towards the length limit.
                    string path = new Uri(subjectDossierSelector.SelectedDossier.Path).LocalPath;
                    this.LengthValidationRule.DossierPaths.Add(path);
                    this.SelectedSubjectDossierPath = path;
                }
                if (this.subjectDossierSelector.SelectedDossier == null)
                {
                    this.SelectedSubjectDossierPath = null;
                }
                this.UpdateRemainingCharactersCheck();
            }

            if (this.performDistribution)
            {
                this.saveToAllRelationDossiersCheckBox.IsEnabled = subjectDossierSelected;
            }

            this.EnableNextButton();
            this.ShowNavigateFileEditPageCheckBox();

            SetSelectedDossierLabels();
        }

        /// <summary>
        /// Handles the selector moving to a site collection, with any trailing slash removed, that
        /// is not yet a known portal. Relation dossiers are reloaded for the chosen address, the
        /// site is stored as a portal and inserted at the top of the combo with a remove menu, the
        /// menus are renumbered, and index 0 is selected.
        /// </summary>
        private void SubjectDossierSelector_WebSelectionChanged(object sender, SiteEventArgs e)
        {
            string siteCollection = e.Path;
            if (siteCollection.EndsWith("/"))
            {
                siteCollection = siteCollection.Substring(0, siteCollection.Length - 1);
            }

            if (!manageCommonSettings.GetKnownPortals().Contains(siteCollection))
            {
                if (this.emailComboBox.SelectedIndex != -1)
                {
                    string emailaddress = (this.emailComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                    this.LoadRelationDossiers(emailaddress);
                }

                manageCommonSettings.AddPortalSetting(siteCollection, true);

                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = siteCollection;
                cbi.ContextMenu = AddPortalsContextmenu(this.portalComboBox.Items.Count);

                this.portalComboBox.Items.Insert(0, cbi);

                foreach (ComboBoxItem cbiItem in this.portalComboBox.Items)
                {
                    if (cbiItem.ContextMenu != null)
                    {
                        cbiItem.ContextMenu.Name = "item" + this.portalComboBox.Items.IndexOf(cbiItem).ToString();
                    }
                }

                this.portalComboBox.SelectedIndex = 0;
            }
        }

        private void SubjectDossierSelector_PortalError(object sender, Exception e)
        {
            // A portal error from the subject selector always opens the error dialog, with or
            // without an administration filter.
            this.ShowException(Properties.Resources.DossierSelectionPF_PortalError, e);
        }

        /// <summary>
        /// Load errors from either selector are shown and logged only when no administration filter
        /// applies; with a filter they are ignored.
        /// </summary>
        private void DossierSelector_PortalLoadError(object sender, Exception e)
        {
            if (this.AdministrationIdToFilter.Equals(Guid.Empty))
            {
                this.ShowException(String.Format(Properties.Resources.LoadingPortalError, Properties.Resources.LoadingPortalError_NoDossiersFound));
                Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "SubjectDossierSelector_PortalLoadError-exception", e);
            }
        }

        /// <summary>
        /// Does the same bookkeeping as the subject handler for the relation side, using
        /// DetermineSelectedRelationDossierDetail to get the path. Unlike the subject handler, it
        /// runs in every mode, including several mails.
        /// </summary>
        private void RelationDossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            if (errorCount != 0)
            {
                errorCount = 0;
                this.filenameTextBox.Text = this.filenameTextBox.Text;
            }
            this.EnableNextButton();
            this.ShowNavigateFileEditPageCheckBox();

            SetSelectedDossierLabels();

            if (this.LengthValidationRule.DossierPaths == null)
            {
                this.LengthValidationRule.DossierPaths = new List<string>();
            }
            if (this.LengthValidationRule.DossierPaths.Contains(this.SelectedRelationDossierPath))
            {
                this.LengthValidationRule.DossierPaths.Remove(this.SelectedRelationDossierPath);
            }
            DossierDetail selectionDossier = relationDossierSelector.DetermineSelectedRelationDossierDetail();
            if (selectionDossier != null && selectionDossier.Path != null && !this.LengthValidationRule.DossierPaths.Contains(selectionDossier.Path))
            {
                String filepath = new Uri(selectionDossier.Path).LocalPath;
                this.LengthValidationRule.DossierPaths.Add(filepath);
                this.SelectedRelationDossierPath = filepath;
            }
            if (selectionDossier == null)
            {
                this.SelectedRelationDossierPath = null;
            }
            this.UpdateRemainingCharactersCheck();
        }

        /// <summary>
        /// Finds the tree item the context menu was opened on, removes that menu and deselects the
        /// item.
        /// </summary>
        private void DeselectDossierItem_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = ((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as TreeViewItem;
            tvi.ContextMenu = null;
            tvi.IsSelected = false;
        }

        /// <summary>
        /// Appends a dot and the current extension text when the name does not already end with it.
        /// For example, report becomes report.docx, while report.docx stays as it is.
        /// </summary>
        private void FilenameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.filenameTextBox.Text.EndsWith(this.extensionComboBox.Text))
            {
                this.filenameTextBox.Text += "." + this.extensionComboBox.Text;
            }
        }

        /// <summary>
        /// Shows the current length against the limit, for example 20 / 128.
        /// </summary>
        private void FilenameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.filenameSizeLabel.Content = this.filenameTextBox.Text.Length.ToString() + " / " + this.NumberOfCharacters.ToString();
        }

        /// <summary>
        /// Save-to-all counts as a destination on its own and rules out the properties option.
        /// </summary>
        private void SaveToAllRelationDossiersCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.allRelationDossiersSelected = true;
            this.EnableNextButton();
            this.ShowNavigateFileEditPageCheckBox();
        }

        private void SaveToAllRelationDossiersCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.allRelationDossiersSelected = false;
            this.EnableNextButton();
            this.ShowNavigateFileEditPageCheckBox();
        }

        /// <summary>
        /// Loaded is raised again whenever the kept-alive page re-enters the visual tree, for
        /// example when navigating back, so the flag limits setup to the first time.
        /// SaveDestinations is created here, and SelectedPortal defaults to SiteCollectionUrl,
        /// before the credentials step that leads to InitGui.
        /// </summary>
        private void DossierSelectionFunction_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isPageInitialized)
            {
                return;
            }
            this.isPageInitialized = true;
            this.SaveDestinations = new List<DossierDetail>();
            if (string.IsNullOrEmpty(this.SelectedPortal))
            {
                this.SelectedPortal = this.SiteCollectionUrl;
            }

            this.InitCredentialsAndCookie();
        }

        /// <summary>
        /// Receives the file-name box's validation errors, since NotifyOnValidationError is set on
        /// its binding. errorCount becomes 1 while the box has any error in single-item modes and 0
        /// otherwise. Marking the event handled stops it bubbling further.
        /// </summary>
        private void OnTextBoxError(object sender, ValidationErrorEventArgs e)
        {
            if (System.Windows.Controls.Validation.GetHasError(this.filenameTextBox) && this.MailItems == null)
            {
                this.errorCount = 1;
            }
            else
            {
                this.errorCount = 0;
            }

            e.Handled = true;
            this.EnableNextButton();
        }

        /// <summary>
        /// The two navigate-after-save options exclude each other: checking one unchecks the other.
        /// </summary>
        private void NavigateDossierCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.NavigateToDossier = true;
            if (this.navigateFileEditPageCheckBox.IsChecked.Value)
            {
                this.navigateFileEditPageCheckBox.IsChecked = false;
            }
        }

        private void NavigateDossierCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            this.NavigateToDossier = false;
        }


        private void NavigateFileEditPageCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.NavigateToProperties = true;
            if (this.navigateDossierCheckBox.IsChecked.Value)
            {
                this.navigateDossierCheckBox.IsChecked = false;
            }
        }

        private void NavigateFileEditPageCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            this.NavigateToProperties = false;
        }

        /// <summary>
        /// Handed to the next page as RegisterDistribution. The box is visible only for exported
        /// mails and distribution runs.
        /// </summary>
        private void RegisterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.RegisterDistribution = true;
        }

        private void RegisterCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.RegisterDistribution = false;
        }
        #endregion "UI stuff"

        #region Properties

        /// <summary>
        /// Non-null only in the multi-mail mode; the other modes leave it null, which many branches
        /// test.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MailItem[] MailItems { get; set; }

        public Microsoft.Office.Interop.Outlook.MailItem Mailitem
        {
            get
            {
                return this._mailitem;
            }

            set
            {
                this._mailitem = value;
            }
        }
        private Microsoft.Office.Interop.Outlook.MailItem _mailitem;

        public bool MailFromExport
        {
            get
            {
                return this._mailFromExport;
            }

            set
            {
                this._mailFromExport = value;
            }
        }
        private bool _mailFromExport;

        public bool SendMail
        {
            get
            {
                return this._sendMail;
            }

            set
            {
                this._sendMail = value;
            }
        }
        private bool _sendMail;


        public Microsoft.Office.Interop.Word.Document ActiveDocument
        {
            get
            {
                return _activeDocument;
            }

            set
            {
                _activeDocument = value;
            }
        }

        private Microsoft.Office.Interop.Word.Document _activeDocument;

        public Microsoft.Office.Interop.Excel.Workbook Workbook
        {
            get
            {
                return _workbook;
            }

            set
            {
                _workbook = value;
            }
        }

        private Microsoft.Office.Interop.Excel.Workbook _workbook;

        public Dictionary<string, object> UsedDistributionList
        {
            get
            {
                return _usedDistributionList;
            }

            set
            {
                _usedDistributionList = value;
            }
        }

        private Dictionary<string, object> _usedDistributionList;


        public Dictionary<string, object> UsedCommunicationChannel
        {
            get
            {
                return _usedCommunicationChannel;
            }

            set
            {
                _usedCommunicationChannel = value;
            }
        }

        private Dictionary<string, object> _usedCommunicationChannel;

        public String FileName { get; set; }
        public Guid AdministrationIdToFilter
        {
            get
            {
                return _administrationIdToFilter;
            }

            set
            {
                _administrationIdToFilter = value;
            }
        }
        public List<Uri> AdministrationSubjectDossierUris { get; set; }

        /// <summary>
        /// A non-empty name shows the administration row with that name, and an empty one hides it.
        /// The setter touches controls, so it works only after InitializeComponent.
        /// </summary>
        public String AdministrationNameToFilter
        {
            get
            {
                return _administrationNameToFilter;
            }

            set
            {
                _administrationNameToFilter = value;

                if (!String.IsNullOrEmpty(value))
                {
                    this.AdministrationGrid.Visibility = Visibility.Visible;
                    this.administrationValueLabel.Content = value;
                }
                else
                {
                    this.AdministrationGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Used by LoadPartiesAndDistributionlist, which queries only the first id, and passed on
        /// to the SaveMail page.
        /// </summary>
        public List<Guid> DistributionListIds { get; set; }

        public Guid SelectedSelectionId { get; set; }

        /// <summary>
        /// Set by the caller and passed unchanged to the SaveMail page, as are the two properties
        /// below.
        /// </summary>
        public Boolean IsExplicitCommunicationChannel { get; set; }

        public Boolean OverruleFilterDenyDuplicateMemberMailing { get; set; }

        public String DataSourceLocation { get; set; }

        public Dictionary<string, Object> SelectedChannel { get; set; }

        public bool RegisterDistribution { get; set; }

        public bool NavigateToDossier { get; set; }

        public bool NavigateToProperties { get; set; }

        public string SelectedPortal { get; set; }

        /// <summary>
        /// Created in the Loaded handler and rebuilt by DetermineSaveDestinations. The same list
        /// instance is handed to the next page.
        /// </summary>
        public List<DossierDetail> SaveDestinations { get; set; }

        public String SiteCollectionUrl { get; set; }

        /// <summary>
        /// Set by the credentials thread. Code in this class casts it to NetworkCredential for the
        /// user name and password.
        /// </summary>
        public System.Net.ICredentials Credentials { get; set; }

        /// <summary>
        /// Fetched with the credentials before InitGui runs, and passed to both follow-up pages.
        /// </summary>
        public Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie AuthCookie { get; set; }

        /// <summary>
        /// Derived from saveAction: true only for SaveWithoutAttachments.
        /// </summary>
        public bool SkipAttachtments
        {
            get
            {
                return this.saveAction.Equals(SaveAction.SaveWithoutAttachments);
            }
        }

        /// <summary>
        /// Derived from saveAction: true only for SaveAttachmentsOnly.
        /// </summary>
        public bool AttachtmentsOnly
        {
            get
            {
                return this.saveAction.Equals(SaveAction.SaveAttachmentsOnly);
            }
        }

        /// <summary>
        /// Current file-name length limit shown in the size counter. It starts at 128 and is never
        /// raised above that.
        /// </summary>
        private int NumberOfCharacters
        {
            get;
            set;
        }

        /// <summary>
        /// Created in InitGui. Its DossierPaths list holds at most one subject path and one
        /// relation path, tracked through the two path properties below.
        /// </summary>
        private LengthValidationRule LengthValidationRule
        {
            get;
            set;
        }

        /// <summary>
        /// Local path the subject side last added to DossierPaths, or null when no subject dossier
        /// is selected.
        /// </summary>
        private string SelectedSubjectDossierPath
        {
            get;
            set;
        }

        /// <summary>
        /// Local path the relation side last added to DossierPaths, or null when the relation
        /// selector reports no dossier.
        /// </summary>
        private string SelectedRelationDossierPath
        {
            get;
            set;
        }

        #endregion
    }
}
