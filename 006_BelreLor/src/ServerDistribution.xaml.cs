/*
 * Sends an Outlook mail item as a server-side distribution, either to a set of distribution lists
 * or to one selection, depending on which constructor built the dialog. On load the dialog sets up
 * its case; for lists it counts members on a background thread through the distribution web
 * service, then updates the grid, the count label and the test-mail validation limit on the UI
 * thread. Test options, dossier choices and member counts all feed EnableSendButton, which decides
 * whether Send is enabled. Sending runs on a tracked worker thread and calls either the
 * web-service route or the SMTP route. It then sets the mail's To address and the dialog result,
 * and closing the window aborts that thread if it is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using BelreLor.Properties;
using Binding = System.Windows.Data.Binding;

namespace BelreLor
{
    public partial class ServerDistribution : WccWindow
    {
        /// <summary>
        /// Reads the stored "SendViaSmtpDistribution" value when the list count finishes, and
        /// writes it back each time Send is clicked.
        /// </summary>
        ManageCommonSettings manageCommonSettings = new ManageCommonSettings();
        /// <summary>
        /// True only when the selection constructor ran; otherwise it keeps its default false. It
        /// picks the GUI setup, whether member counts are loaded, whether Send needs a non-zero
        /// count, and which service call sends the mail.
        /// </summary>
        bool isSelectionCase;
        /// <summary>
        /// The only worker thread the window keeps; AbortThreads checks it on close. The counting
        /// and list-update threads are started without storing them.
        /// </summary>
        Thread sentMailsThread;
        private ICredentials _credentials;

        /// <summary>
        /// Passed to the dossier selector. When MultiAdministration equals "multiple"
        /// (case-insensitive), it is also sent as the parent administration.
        /// </summary>
        public Guid AdministrationIdToFilter { get; set; }
        public Microsoft.Office.Interop.Outlook.MailItem Mailitem { get; set; }
        public string MultiAdministration { get; set; }
        public List<DistributionList> SelectedDistributionLists { get; set; }
        /// <summary>
        /// Must be set before the window loads: InitGui reads it for the options label. It is also
        /// copied into the distribution choices on send.
        /// </summary>
        public bool MailAllMembersWithNoMailingAddress { get; set; }
        public string SelectedView { get; set; }
        public Guid SelectedSelectionId { get; set; }
        /// <summary>
        /// Must be assigned after construction and before loading, because Loaded, the Credentials
        /// lookup and every WebClient use it.
        /// </summary>
        public string SiteCollectionUrl { get; set; }
        /// <summary>
        /// Read only in the list-case Loaded path, to show or hide the overrule checkbox and the
        /// earlier-distribution labels.
        /// </summary>
        public bool DenyDuplicateMemberMailing { get; set; }
        public bool ViewHasCharacteristics { get; set; }
        /// <summary>
        /// Sent to the service only in the selection case.
        /// </summary>
        public DateTime? DateForFilteringCharacteristics { get; set; }

        /// <summary>
        /// Loaded lazily from the credential cache for SiteCollectionUrl on first read, unless the
        /// caller assigned a value. A null result is looked up again on the next read.
        /// </summary>
        public ICredentials Credentials
        {
            get
            {
                if (_credentials == null)
                {
                    _credentials = new ManageCommonSettings().GetCredentialFromCache(SiteCollectionUrl);
                }
                return _credentials;
            }

            set
            {
                _credentials = value;
            }
        }
        /// <summary>
        /// This value and MaximumNoOfMailsForTestDistribution are the binding sources of the two
        /// test text boxes (their DataContext is this window), and they become the TestDetail when
        /// a test mail is sent.
        /// </summary>
        public string AddressForTestDistribution { get; set; }
        /// <summary>
        /// Stays 0 until the count thread reports. In the list case EnableSendButton keeps Send
        /// disabled while it is 0.
        /// </summary>
        public int NumberOfMembersLoaded { get; set; }
        public int MaximumNoOfMailsForTestDistribution { get; set; }
        /// <summary>
        /// These three are set only from the dossier selector's DistributionChoiceChanged event.
        /// </summary>
        public bool SaveToDossier { get; private set; }
        public bool SaveToRelationDossier { get; private set; }
        public Uri SaveToSubjectDossierPath { get; private set; }
        
        public bool CreateDistribution
        {
            get
            {
                return this.registerDistributionSelector.CreateDistribution;
            }
        }

        /// <summary>
        /// An indeterminate (null) checkbox reads as false. The send path reads the checkbox
        /// directly rather than this property.
        /// </summary>
        public bool OverruleBlockMailing
        {
            get
            {

                if (overruleBlockmailingCheckBox.IsChecked != null)
                    return (bool)overruleBlockmailingCheckBox.IsChecked;
                return false;
            }
            set
            {
                this.overruleBlockmailingCheckBox.IsChecked = value;
            }
        }

        /// <summary>
        /// Shared base for both public constructors. It leaves isSelectionCase false, so a window
        /// built only through it takes the list path.
        /// </summary>
        public ServerDistribution(Microsoft.Office.Interop.Outlook.MailItem item, Guid administrationId, string multiAdministration, string selectedView)
        {
            this.InitializeComponent();

            this.Mailitem = item;
            this.AdministrationIdToFilter = administrationId;
            this.MultiAdministration = multiAdministration;
            this.SelectedView = selectedView;
            // Sets the resource culture before any resource strings are read, so the labels filled
            // in InitGui or InitSelectionGui use the configured culture.
            Properties.Resources.Culture = new CultureInfo(Settings.Default.UsedCulture);
            // Gives the test text boxes this window as their binding source for the address and
            // maximum-mail properties.
            testAddressTextBox.DataContext = this;
            testMaxMailsTextBox.DataContext = this;
        }

        
        /// <summary>
        /// List case: the lists are shown and counted when the window loads.
        /// </summary>
        public ServerDistribution(Microsoft.Office.Interop.Outlook.MailItem item, List<DistributionList> selectedDistributionLists, string selectedView, Guid administrationId, string multiAdministration)
            : this(item, administrationId, multiAdministration, selectedView)
        {
            this.isSelectionCase = false;
            this.SelectedDistributionLists = selectedDistributionLists;
            this.SelectedView = selectedView;
        }

        /// <summary>
        /// Selection case: only the selection id is sent to the service, and its name is shown at
        /// once.
        /// </summary>
        public ServerDistribution(Microsoft.Office.Interop.Outlook.MailItem item, Guid selectionId, string selectionName, string selectedView, Guid administrationId, string multiAdministration)
            : this(item, administrationId, multiAdministration, selectedView)
        {
            this.isSelectionCase = true;
            this.SelectedSelectionId = selectionId;
            this.SelectedView = selectedView;
            selectionNameLabel.Content = selectionName;
        }

        /// <summary>
        /// Resets the member count, fills in the labels for the chosen case, and in the list case
        /// starts the background count that enables Send.
        /// </summary>
        private void ServerDistribution_Loaded(object sender, RoutedEventArgs e)
        {
            this.NumberOfMembersLoaded = 0;
            if (this.isSelectionCase)
            {
                this.InitSelectionGui();
            }
            else
            {
                this.InitGui();
            }
            if (!isSelectionCase)
            {
                // Both callbacks run on the UI thread through Dispatcher.Invoke, because they
                // touch controls that a worker thread may not access.
                Action<string, Exception> onError = delegate (string error, Exception thrownException)
                {
                    this.ShowException(string.Format(Properties.Resources.ServerDistribution_UpdateListsError, error), thrownException);
                    this.loadingGrid.Visibility = Visibility.Collapsed;
                };
                Action<int> onFinished = delegate (int numberOfMembers)
                {
                    // Also finds the RangeValidationRule on the test-max binding by type name and
                    // sets its maximum to the member count, so a test run cannot ask for more
                    // mails than there are members; for example, 150 members allows 1 to 150.
                    NumberOfMembersLoaded = numberOfMembers;
                    (testMaxMailsTextBox.GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules.First(vr => vr.GetType().Name == "RangeValidationRule") as RangeValidationRule).MaximumValue = numberOfMembers;
                    this.distributionListsDataGrid.ItemsSource = this.SelectedDistributionLists;
                    this.listMembercountValueLabel.Content = numberOfMembers.ToString();
                    this.loadingGrid.Visibility = Visibility.Collapsed;
                    this.EnableSendButton();
                    // Restores the last SMTP choice only after a successful count, since the
                    // checkbox is saved as "True" or "False" on each send.
                    if (manageCommonSettings.GetSettingValue("SendViaSmtpDistribution") == "True")
                    {
                        this.smtpDistributionCheckBox.IsChecked = true;
                    }
                };
                // With no lists an error is shown and no count runs, so NumberOfMembersLoaded
                // stays 0 and Send stays disabled.
                if (this.SelectedDistributionLists != null && this.SelectedDistributionLists.Count > 0)
                {
                    this.loadingGrid.Visibility = Visibility.Visible;

                    // Adds up the current member count of each list with one WebClient. For lists
                    // of 120 and 30 members, onFinished receives 150. Any exception stops the loop
                    // and goes to onError instead of onFinished. A caught ThreadAbortException is
                    // rethrown by the runtime at the end of its catch block, so onFinished is not
                    // reached.
                    Thread thread = new Thread(delegate ()
                    {
                        var totalNumberOfMembers = 0;
                        try
                        {
                            using (WebClient svc = new WebClient(SiteCollectionUrl, true))
                            {
                                foreach (var list in this.SelectedDistributionLists)
                                {
                                    int numbeOfMembers = svc.DistributionService.GetCurrentDistributionListMemberCount(list.Id);
                                    totalNumberOfMembers += numbeOfMembers;
                                }
                            }
                        }
                        catch (ThreadAbortException) { }
                        catch (Exception ex)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                            return;
                        }
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, totalNumberOfMembers);
                    });
                    thread.Start();
                }
                else
                {
                    this.ShowException(Properties.Resources.ServerDistribution_LoadError);
                    this.loadingGrid.Visibility = Visibility.Collapsed;
                }

                // These visibility settings run right away, without waiting for the count thread.
                this.denyDuplicateMemberMailingLabel.Visibility = System.Windows.Visibility.Visible;
                if (this.DenyDuplicateMemberMailing)
                {
                    this.overruleDenyDuplicateMemberMailingCheckBox.Visibility = System.Windows.Visibility.Visible;
                    this.denyDuplicateMemberMailingValueLabel.Content = Properties.Resources.Yes;
                    this.membersInEarlierDistributionLabel.Visibility = System.Windows.Visibility.Visible;
                    this.membersInEarlierDistributionValueLabel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.overruleDenyDuplicateMemberMailingCheckBox.Visibility = System.Windows.Visibility.Hidden;
                    this.membersInEarlierDistributionLabel.Visibility = System.Windows.Visibility.Hidden;
                    this.membersInEarlierDistributionValueLabel.Visibility = System.Windows.Visibility.Hidden;
                    this.denyDuplicateMemberMailingValueLabel.Content = Properties.Resources.No;
                }
            }
            else
            {
                // Selection case: there is nothing to count, and the SMTP option is hidden, so the
                // checkbox stays at its default.
                this.loadingGrid.Visibility = Visibility.Collapsed;
                this.smtpDistributionCheckBox.Visibility = Visibility.Collapsed;
            }
            
        }

        /// <summary>
        /// Aborts only the send thread, and only if it is still alive.
        /// </summary>
        private void ServerDistribution_Closing(object sender, CancelEventArgs e)
        {
            this.AbortThreads();
        }

        /// <summary>
        /// Saves the dossier choice and rechecks Send. A path that the Uri constructor rejects is
        /// caught and leaves SaveToSubjectDossierPath null, which EnableSendButton treats as no
        /// subject dossier.
        /// </summary>
        private void RegisterDistributionSelector_DistributionChoiceChanged(object sender, WccRegisterDistributionSelector.DistributionChoiceEventArgs e)
        {
            this.SaveToDossier = e.SaveToDossiersChecked;
            this.SaveToRelationDossier = e.SaveToRelationChecked;
            Uri uri = null;
            try
            {
                if (!string.IsNullOrEmpty(e.SaveToSubjectDossierPath))
                {
                    uri = new Uri(e.SaveToSubjectDossierPath);
                }
            }
            catch
            { }
            this.SaveToSubjectDossierPath = uri;
            this.EnableSendButton();
        }

        private void RegisterDistributionSelector_PortalStructureError(object sender, Exception e)
        {
            this.ShowException(Properties.Resources.DossierSelectionPF_PortalError, e);
        }

        private void TestMailingCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox counts as unchecked, which hides the test fields and ends
            // test mode.
            bool isChecked = (sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value;
            this.testAddressLabel.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
            this.testAddressTextBox.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
            this.testMaxMailsLabel.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
            this.testMaxMailsTextBox.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
            // Tells the selector whether this is a test distribution.
            this.registerDistributionSelector.TestDistribution = isChecked;
            testAddressTextBox.DataContext = this;
            EnableSendButton();
        }

        private void TestAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSendButton();
        }

        private void TestMaxMailsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSendButton();
        }

        /// <summary>
        /// Marks any composed text that contains a non-digit as handled, so "5" is inserted while
        /// "a" or "-" is dropped.
        /// </summary>
        private void TestMaxMailsTextBoxReminderTextBlock_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Clears the mail's billing information when it has any, then starts the send. The SMTP
        /// checkbox state is saved immediately, without waiting for the send result.
        /// </summary>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Mailitem.BillingInformation))
                Mailitem.BillingInformation = "";
            this.SentDistributionMail();
            manageCommonSettings.UpdateSettingValue("SendViaSmtpDistribution", smtpDistributionCheckBox.IsChecked.ToString(), true);
        }

        /// <summary>
        /// Asks the server to rebuild each selected list and sums the returned member counts. For
        /// lists that deny duplicate mailing, it also sums the members already reached by earlier
        /// mailings.
        /// </summary>
        private void UpdateListButton_Click(object sender, RoutedEventArgs e)
        {
            Action<string, Exception> onError = delegate (string error, Exception thrownException)
            {
                // Restores the update controls. Send is left as the click handler set it.
                this.updatingListProgressBar.Visibility = Visibility.Collapsed;
                this.updatingListLabel.Visibility = Visibility.Collapsed;
                this.updateListButton.IsEnabled = true;
                this.ShowException(string.Format(Properties.Resources.ServerDistribution_UpdateListsError, error), thrownException);
                this.loadingGrid.Visibility = Visibility.Collapsed;
            };
            Action<int> updateMembersInEarlierDistributionValueLabel = delegate (int count)
            {
                this.membersInEarlierDistributionValueLabel.Content = count.ToString();
            };
            Action<int> onFinished = delegate (int numberOfMembers)
            {
                // Same limit update as after the initial count: the test-max range rule gets the
                // refreshed member total as its maximum.
                NumberOfMembersLoaded = numberOfMembers;
                (testMaxMailsTextBox.GetBindingExpression(TextBox.TextProperty).ParentBinding.ValidationRules.First(vr => vr.GetType().Name == "RangeValidationRule") as RangeValidationRule).MaximumValue = numberOfMembers;
                // Setting ItemsSource again refreshes the grid, which shows the LastUpdated values
                // changed on the worker thread.
                this.distributionListsDataGrid.ItemsSource = this.SelectedDistributionLists;
                this.listMembercountValueLabel.Content = numberOfMembers.ToString();
                this.updatingListProgressBar.Visibility = Visibility.Collapsed;
                this.updatingListLabel.Visibility = Visibility.Collapsed;
                this.updateListButton.IsEnabled = true;
                this.EnableSendButton();
            };

            // Send is disabled while lists are rebuilt. onFinished re-enables it through
            // EnableSendButton.
            this.updatingListProgressBar.Visibility = Visibility.Visible;
            this.updatingListLabel.Visibility = Visibility.Visible;
            this.updateListButton.IsEnabled = false;
            this.sendButton.IsEnabled = false;

            Thread thread = new Thread(delegate ()
            {
                var totalNumberOfMembers = 0;
                try
                {
                    using (WebClient svc = new WebClient(SiteCollectionUrl, true))
                    {
                        int totalMembersInEarlierDistribution = 0;
                        foreach (var list in this.SelectedDistributionLists)
                        {
                            // Each list's update call returns its new member count, which is added
                            // to the total passed to onFinished.
                            int numberOfMembersInList = svc.DistributionService.UpdateDistributionList(list.Id);
                            totalNumberOfMembers += numberOfMembersInList;
                            // Stamped with the local time on the client; the grid shows it once
                            // onFinished rebinds.
                            list.LastUpdated = DateTime.Now;
                            if (list.DenyDuplicateMemberMailing)
                            {
                                int numberOfMembersInEarlierDistribution = svc.DistributionService.GetNumberOfMembersInPreviousMailings(list.Id);
                                totalMembersInEarlierDistribution += numberOfMembersInEarlierDistribution;
                                // Pushes the running total after each qualifying list, so
                                // earlier-mailing counts of 4 and then 7 show 4, then 11.
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateMembersInEarlierDistributionValueLabel, totalMembersInEarlierDistribution);
                            }
                        }
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                    return;
                }
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, totalNumberOfMembers);
            });
            thread.Start();
        }

        private void AbortThreads()
        {
            //Do this only when still working
            if (sentMailsThread != null && sentMailsThread.IsAlive)
            {
                // Aborting raises ThreadAbortException in the send thread, whose catch block
                // leaves the subject marker in place and reports nothing.
                sentMailsThread.Abort();
            }
        }

        /// <summary>
        /// Single place that decides whether Send is enabled; it is called after counts, test-field
        /// edits and dossier choices change.
        /// </summary>
        private void EnableSendButton()
        {
            // Test-field validation errors count only while test mailing is checked; when it is
            // unchecked, both flags are true.
            bool validAddressForTestDistribution = !(testMailingCheckBox.IsChecked.HasValue && testMailingCheckBox.IsChecked.Value) || !Validation.GetHasError(testAddressTextBox);
            bool validMaxMailForTestDistribution = !(testMailingCheckBox.IsChecked.HasValue && testMailingCheckBox.IsChecked.Value) || !Validation.GetHasError(testMaxMailsTextBox);
            // The selection case has no member count, so it always passes this check.
            bool listHasMembers = isSelectionCase ? true : this.NumberOfMembersLoaded != 0;

            //Check if saving in subject or relation dossier has an distribution added (multiple storagelocations == no distribution)
            bool correctLocationChoice = false;

            // Saving to dossiers needs a relation dossier or a subject dossier path. SaveToDossier
            // true with neither chosen leaves correctLocationChoice false and Send disabled.
            if (this.SaveToDossier)
            {
                if (this.SaveToRelationDossier || this.SaveToSubjectDossierPath != null)
                {
                    correctLocationChoice = true;
                }
            }
            else
            {
                correctLocationChoice = true;
            }

            this.sendButton.IsEnabled = listHasMembers && validAddressForTestDistribution && validMaxMailForTestDistribution && correctLocationChoice;
        }

        /// <summary>
        /// List-case setup: fills in the list-specific labels, shows the list grid and the loading
        /// overlay, and sets up the dossier and test sections.
        /// </summary>
        private void InitGui()
        {
            this.Title = Properties.Resources.ServerDistribution_WindowTitle;
            this.titleLabel.Content = Properties.Resources.ServerDistribution_titleLabel;
            this.descriptionTextBlock.Text = Properties.Resources.ServerDistribution_descriptionLabel;
            this.selectedListLabel.Content = Properties.Resources.ServerDistribution_selectedListLabel;
            this.listsLabel.Text = Properties.Resources.ServerDistribution_selectedListsLabel;
            this.listMembercountLabel.Content = Properties.Resources.ServerDistribution_listMembercountLabel;
            this.distributionOptionsLabel.Content = Properties.Resources.DLWindow_DistributionOptions;
            this.distributionOptionsValueLabel.Content = this.MailAllMembersWithNoMailingAddress ? Properties.Resources.DLWindow_AllMembersWithNoMailingAddress : Properties.Resources.DLWindow_AllMembersWithEmail;
            this.sendButton.Content = Properties.Resources.ServerDistribution_SendButton;
            this.cancelButton.Content = Properties.Resources.CancelButton;
            this.ServerDistributionReminderTextBlock.Text = Properties.Resources.ServerDistribution_ReminderLabel;
            this.denyDuplicateMemberMailingLabel.Content = Properties.Resources.ServerDistribution_DenyDuplicateMemberMailingLabel;
            this.overruleDenyDuplicateMemberMailingCheckBox.Content = Properties.Resources.ServerDistribution_OverruleDenyDuplicateMemberMailingCheckBox;
            this.overruleBlockmailingCheckBox.Content = Properties.Resources.DLWindow_overruleBlockMailingCheckBox;
            this.distributionlistCaseDetailsGrid.Visibility = Visibility.Visible;
            this.selectionCaseDetailsGrid.Visibility = Visibility.Collapsed;

            // The overlay stays up until the count thread reports success or an error.
            this.loadingGrid.Visibility = Visibility.Visible;

            this.InitDossiersgrid();
            this.InitTestGrid();

            // Kept disabled until a non-zero member count arrives through EnableSendButton.
            this.sendButton.IsEnabled = false;
        }

        /// <summary>
        /// Passes the credentials, site URL and administration filter to the dossier selector and
        /// subscribes to its events. Reading Credentials here triggers the cache lookup, so
        /// SiteCollectionUrl must already be set.
        /// </summary>
        private void InitDossiersgrid()
        {
            this.recordLabel.Content = Properties.Resources.ServerDistribution_recordLabel;
            this.registerDistributionSelector.Credentials = this.Credentials;
            this.registerDistributionSelector.SiteCollectionUrl = SiteCollectionUrl;
            this.registerDistributionSelector.AdministrationIdToFilter = this.AdministrationIdToFilter;
            this.registerDistributionSelector.SetCulture(Settings.Default.UsedCulture);
            this.registerDistributionSelector.PortalStructureError += this.RegisterDistributionSelector_PortalStructureError;
            this.registerDistributionSelector.DistributionChoiceChanged += this.RegisterDistributionSelector_DistributionChoiceChanged;
            // Uses the subject before any send marker is appended to it.
            this.registerDistributionSelector.FileName = Mailitem.Subject;
        }

        /// <summary>
        /// Selection-case setup. There is no count to wait for, so Send starts enabled; a later
        /// EnableSendButton call can still disable it.
        /// </summary>
        private void InitSelectionGui()
        {
            this.Title = Properties.Resources.ServerDistribution_WindowTitle;
            this.titleLabel.Content = Properties.Resources.ServerDistribution_titleLabel;
            this.descriptionTextBlock.Text = Properties.Resources.ServerDistribution_descriptionLabel_selection;
            this.distributionlistCaseDetailsGrid.Visibility = Visibility.Collapsed;
            this.selectionCaseDetailsGrid.Visibility = Visibility.Visible;
            this.Height = 300;
            this.selectedSelectionLabel.Content = Properties.Resources.ServerDistribution_SelectedSelectionLabel;
            this.selectionLabel.Content = Properties.Resources.ServerDistribution_SelectionLabel;
            this.sendButton.Content = Properties.Resources.ServerDistribution_SendButton;
            this.cancelButton.Content = Properties.Resources.CancelButton;
            this.InitDossiersgrid();
            this.InitTestGrid();
            this.sendButton.IsEnabled = true;
        }

        /// <summary>
        /// Resets test mode to hidden with an empty address and a maximum of 1.
        /// </summary>
        private void InitTestGrid()
        {
            this.testTitleLabel.Content = Properties.Resources.ServerDistribution_TestTitle;
            this.testMailingCheckBox.Content = Properties.Resources.ServerDistribution_TestMailingCheckBox;
            this.testAddressLabel.Content = Properties.Resources.ServerDistribution_TestAddressLabel;
            this.testMaxMailsLabel.Content = Properties.Resources.ServerDistribution_TestMaxMailsLabel;

            this.testAddressLabel.Visibility = Visibility.Collapsed;
            this.testAddressTextBox.Visibility = Visibility.Collapsed;
            this.testMaxMailsLabel.Visibility = Visibility.Collapsed;
            this.testMaxMailsTextBox.Visibility = Visibility.Collapsed;
            this.AddressForTestDistribution = "";
            this.MaximumNoOfMailsForTestDistribution = 1;
            this.testMaxMailsTextBox.Text = "1";
            // UpdateSource pushes the text-box values into the bound properties and runs their
            // validation rules, so Validation.GetHasError reflects the reset values.
            this.testAddressTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.testMaxMailsTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Disables the buttons, reads the UI options, then calls the distribution service on
        /// sentMailsThread. It finishes through onFinished or onError on the UI thread.
        /// </summary>
        private void SentDistributionMail()
        {
            // The service returns an e-mail address string, and an empty result means the send
            // failed. The address replaces To unless To already contains it, compared
            // case-insensitively; for example, To "a@b; X@Y" is kept when the result is "x@y".
            Action<string> onFinished = delegate (string ebriefEmailAddress)
            {
                if (!string.IsNullOrEmpty(ebriefEmailAddress))
                {
                    if (string.IsNullOrEmpty(this.Mailitem.To) || !this.Mailitem.To.ToLower().Contains(ebriefEmailAddress.ToLower()))
                        this.Mailitem.To = ebriefEmailAddress;
                }
                else
                {
                    this.ShowException(Properties.Resources.ServerDistribution_sentmailerror);
                }
                // DialogResult is true only when an address came back, so the caller can tell
                // whether the send succeeded.
                Window.GetWindow(this).DialogResult = !string.IsNullOrEmpty(ebriefEmailAddress);
                if (!string.IsNullOrEmpty(ebriefEmailAddress))
                    Window.GetWindow(this).Close();
            };
            // Hides the overlay, shows the error, and re-enables Send and Cancel so the user can
            // try again.
            Action<string, Exception> onError = delegate (string msg, Exception thrownException)
            {
                this.loadingGrid.Visibility = Visibility.Collapsed;
                this.ShowException(msg, thrownException);
                this.sendButton.IsEnabled = true;
                this.cancelButton.IsEnabled = true;
            };
            //Disable controls
            this.sendButton.IsEnabled = false;
            this.cancelButton.IsEnabled = false;
            this.loadingGrid.Visibility = Visibility.Visible;
            this.loadingLabel.Content = "";
            this.progressLabel.Content = Properties.Resources.ServerDistribution_progresslabel_sendingmail;
            // All checkbox states are read here on the UI thread, because the worker thread below
            // must not access controls. Indeterminate boxes count as false.
            bool overruleDenyDuplicateMemberMailing = this.overruleDenyDuplicateMemberMailingCheckBox.IsChecked.HasValue ? this.overruleDenyDuplicateMemberMailingCheckBox.IsChecked.Value : false;
            bool overruleBlockMailing = this.overruleBlockmailingCheckBox.IsChecked.HasValue ? this.overruleBlockmailingCheckBox.IsChecked.Value : false;
            bool isTestCase = this.testMailingCheckBox.IsChecked.HasValue ? (bool)this.testMailingCheckBox.IsChecked.Value : false;
            bool sendViaSmtpDistribution = this.smtpDistributionCheckBox.IsChecked ?? false;
            // Kept so the subject can be restored if sending fails after the marker has been
            // appended.
            string originalSubject = this.Mailitem.Subject;
            //Spawn a new thread to prevent user interface from freezing
            sentMailsThread = new Thread(delegate ()
            {
                try
                {
                    // Stays Guid.Empty unless MultiAdministration equals "multiple", ignoring
                    // case.
                    Guid parentAdministration = Guid.Empty;
                    if (this.MultiAdministration.ToLower() == "multiple")
                        parentAdministration = this.AdministrationIdToFilter;

                    // One guid serves two purposes. On the web-service route it is appended to the
                    // subject (for example, "News" becomes "News##" followed by the guid). On the
                    // SMTP route it is passed to the service directly and the subject is left
                    // unchanged.
                    var guid = Guid.NewGuid();

                    // only change subject if the mail is sent by the web service, because otherwise we get imperssonation problems.
                    if (!sendViaSmtpDistribution)
                        this.Mailitem.Subject += string.Concat("##", guid.ToString()); // marker in the mailitem subject, used by the server to update the distribution

                    string newDistributionId = string.Empty;

                    TestDetail testDetail = null;

                    if (isTestCase)
                    {
                        // Invoke is synchronous, so the worker waits until the message call
                        // returns on the UI thread before continuing.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)GlobalResources.ShowMessage, Properties.Resources.ServerDistribution_testcase_msg);
                        // Uses the values bound from the test text boxes.
                        testDetail = new TestDetail { EmailAddress = AddressForTestDistribution, MaxTestEmails = MaximumNoOfMailsForTestDistribution };
                    }

                    var distributionChoices = new DistributionChoices();
                    distributionChoices.IsInvoiceDistribution = false; // false => not an invoice distribution. We handle invoicing in a separated tool
                    distributionChoices.SelectedView = this.SelectedView;
                    distributionChoices.ViewUsesCharacteristics = ViewHasCharacteristics;
                    distributionChoices.MailAllMembersWithNoMailingAddress = MailAllMembersWithNoMailingAddress;
                    distributionChoices.CreateDistribution = CreateDistribution;
                    // Stays null when the subject-dossier path was missing or could not be parsed.
                    // For the logged StoreLocation, a relation dossier takes precedence over a
                    // subject dossier.
                    distributionChoices.SubjectDossierSavePath = this.SaveToSubjectDossierPath;
                    //storeLocation is passed for log purposes
                    distributionChoices.StoreLocation = this.SaveToRelationDossier ? "RelationDossier" : this.SaveToSubjectDossierPath != null ? "SubjectDossier" : "None";

                    using (WebClient svc = new WebClient(SiteCollectionUrl, true))
                    {
                        if (isSelectionCase)
                        {
                            // Only the selection route gets the characteristics date. The overrule
                            // flags are set only on the list route.
                            distributionChoices.SelectedDateForFilteringCharacterictics = this.DateForFilteringCharacteristics;
                            // Sends the subject, including any marker, and the HTML body;
                            // attachments are not passed on this route.
                            newDistributionId = svc.DistributionService.SentDistributionMailToSelection(this.SelectedSelectionId, Mailitem.Subject, Mailitem.HTMLBody, parentAdministration, distributionChoices, testDetail);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, newDistributionId);
                        }
                        else
                        {
                            distributionChoices.OverruleBlockMailing = overruleBlockMailing;
                            distributionChoices.IgnoreDenyDuplicateMemberMailing = overruleDenyDuplicateMemberMailing;
                            // The service receives only the list ids.
                            var distributionLists = SelectedDistributionLists.Select(dl => dl.Id).ToArray();

                            if (!sendViaSmtpDistribution)
                            {
                                newDistributionId = svc.DistributionService.SentDistributionMailToLists(distributionLists, Mailitem.Subject, Mailitem.HTMLBody, parentAdministration, distributionChoices, testDetail);
                            }
                            else
                            {
                                // Attachments are collected only for the SMTP route, keyed by file
                                // name. Two attachments with the same file name make Add throw,
                                // which restores the subject and ends in onError.
                                var attachments = new Dictionary<string, byte[]>();
                                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in Mailitem.Attachments)
                                {
                                    // Reads a binary MAPI property of the attachment through its
                                    // property accessor. The "as" cast yields null if the value is
                                    // not a byte array.
                                    byte[] attachmentBytes = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37010102") as byte[];
                                    attachments.Add(attachment.FileName, attachmentBytes);
                                }

                                // Creates a COM instance from a fixed CLSID and casts it to an
                                // Outlook Application. The current MAPI user's Exchange entry then
                                // supplies the sender's display name and primary SMTP address.
                                System.Type tNamespace = Type.GetTypeFromCLSID(new System.Guid("0006F03A-0000-0000-C000-000000000046"));
                                Microsoft.Office.Interop.Outlook.Application oApp = Activator.CreateInstance(tNamespace) as Microsoft.Office.Interop.Outlook.Application;
                                Microsoft.Office.Interop.Outlook.ExchangeUser exUser = oApp.GetNamespace("MAPI").CurrentUser.AddressEntry.GetExchangeUser();

                                //Needed for online case when calling the webservice directly
                                distributionChoices.SenderDisplayName = exUser.Name;
                                // Passes the sender address, the unmodified subject, the body, the
                                // attachments and the guid that the web-service route would
                                // otherwise have put in the subject.
                                newDistributionId = svc.DistributionService.SendSMTPDistributionMailToLists(distributionLists, exUser.PrimarySmtpAddress, this.Mailitem.Subject, this.Mailitem.HTMLBody, distributionChoices, attachments, guid, true, testDetail);
                            }
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, newDistributionId);
                        }
                    }
                }
                catch (ThreadAbortException) { /*User canceled, do nothing*/ }
                catch (Exception ex)
                {
                    // Removes the appended marker so the mail item is left as the user wrote it.
                    this.Mailitem.Subject = originalSubject;
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, Properties.Resources.ServerDistribution_sentmailerror + ": " + ex.Message, ex);
                }
            });
            sentMailsThread.Start();
        }

        /// <summary>
        /// Shows the message without exception details.
        /// </summary>
        private void ShowException(string msg)
        {
            this.ShowException(msg, null);
        }
        /// <summary>
        /// Shows the error in a modal ExceptionWindow, blocking until it is closed; callers reach
        /// it on the UI thread, directly or through Dispatcher.Invoke.
        /// </summary>
        private void ShowException(string msg, Exception exception)
        {
            ExceptionWindow window = new ExceptionWindow(msg, exception);
            window.ShowDialog();
        }
    }
}
