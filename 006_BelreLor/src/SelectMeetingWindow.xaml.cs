/*
 * A WPF dialog for choosing a meeting loaded from the server, then acting on it in one of two
 * modes. When built with an Outlook MailItem, it sends that mail to the meeting's participants.
 * Otherwise it fetches a participant view for the meeting and writes the rows into the given Excel
 * worksheet or through Utils.AddDataWord. On Loaded, InitGui sets texts and visibility, then
 * LoadMeetings runs on a background thread; its callback fills the list and, outside Outlook mode,
 * chains into LoadViews. Picking a meeting runs SelectedMeetingChanged, which decides which mail
 * types are offered and recomputes the validator and button states. Each server call runs on its
 * own Thread kept in a field so AbortThreads can stop it, and results return to the UI thread
 * through Dispatcher.Invoke.
 */
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;
using Administration = Welrero.CommunicationCentre.WebClients.MeetingServiceWS.Administration;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;
using System.Windows.Markup;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectMeetingWindow.xaml
    /// </summary>
    public partial class SelectMeetingWindow : WccWindow
    {
        // fields
        private ManageCommonSettings manageCommonSettings = null;

        /// <summary>
        /// ShowAndFilterMeetings drops meetings that have a parent meeting id only while this is
        /// false; both the Loaded handler and the mail-type handler set it to true.
        /// </summary>
        private bool showSubMeetings = false;
        /// <summary>
        /// Starts true, so the first list shows only meetings whose NoOfParticipants is above zero;
        /// the checkbox handler toggles it and refilters.
        /// </summary>
        private bool showOnlyMeetingsWithParticipants = true;

        /// <summary>
        /// Full server result sorted by Date, kept so the filter text and checkboxes can be
        /// reapplied without another server call; it stays null until LoadMeetings receives a
        /// non-empty list, and ShowAndFilterMeetings does nothing while it is null.
        /// </summary>
        List<Meeting> allLoadedMeetings = null;

        /// <summary>
        /// Guid.Empty until the caller sets AdministrationIdToFilter.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
        /// <summary>
        /// Set by LoadViewDetails when the chosen view's column list contains "ObjectId";
        /// EnableCharacteristicButton requires it.
        /// </summary>
        private bool selectedViewHasObjectIdColumn = false;
        /// <summary>
        /// Characteristics picked in SelectCharacteristicWindow; reset to null whenever the mail
        /// type or the meeting changes, and when non-empty LoadMeetingData calls
        /// GetViewWithCharacterictics instead of GetView.
        /// </summary>
        private List<CharacteristicDetail> selectedCharacteristics = null;
        /// <summary>
        /// Filter date returned by the characteristics dialog; when it is null, LoadMeetingData
        /// passes DateTime.MinValue in its place.
        /// </summary>
        private DateTime ? selectedDateForFilteringCharacteristics = null;

        /// <summary>
        /// One field per kind of background work, so AbortThreads can find and stop whichever of
        /// the five is still running; starting the same kind again overwrites the previous
        /// reference.
        /// </summary>
        private Thread loadMeetingThread = null;
        private Thread sentMeetingMailThread = null;
        private Thread loadDataThread = null;
        private Thread loadViewsThread = null;
        private Thread loadViewsDetailsThread = null;

        /// <summary>
        /// Lazily filled cache behind the Credentials property.
        /// </summary>
        private System.Net.ICredentials _credentials;

        // constructor
        public SelectMeetingWindow()
        {
            InitializeComponent();
            // Set before any resource lookup made by InitGui on Loaded, so all texts and labels
            // come out in the culture stored in UsedCulture.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            // Makes the two test-distribution text boxes resolve their bindings against this
            // window; UpdateMaximumMailValidator and InitTestGrid rely on those bindings existing.
            testAddressTextBox.DataContext = this;
            testMaxMailsTextBox.DataContext = this;
            manageCommonSettings = new ManageCommonSettings();
        }
        
        // constructor
        public SelectMeetingWindow(object item) :this()
        {
            // If item is neither a MailItem nor a Worksheet, both properties stay null; the window
            // then runs in non-Outlook mode, and LoadMeetingData takes the AddDataWord branch
            // because ActiveWorksheet is null.
            if (item is MailItem)
            {
                Mailitem = item as MailItem;
            }

            else if (item is Worksheet)
            {
                ActiveWorksheet = item as Worksheet;
            }
        }

        public MailItem Mailitem { get; set; }

        public Worksheet ActiveWorksheet { get; set; }

        // properties
        public string MultiAdministration { get; set; }

        /// <summary>
        /// Decides the mode almost everywhere: true only when a MailItem was given, which selects
        /// sending mail over loading data into a document.
        /// </summary>
        private bool SourceIsOutlook => Mailitem != null;

        public string SelectedView { get; set; }

        /// <summary>
        /// Passed to GetMeetings, the distribution selector and the characteristics window; it
        /// becomes the administration id of server calls only when MultiAdministration is
        /// "multiple" (compared case-insensitively).
        /// </summary>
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

        /// <summary>
        /// Used to build every WebClient, to look up cached credentials and as the context for
        /// every log message, so it must be set before the window loads.
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        public bool MailOnlyParticipantsWithoutEmail { get; set; }

        public string FileLocation { get; set; }

        /// <summary>
        /// Written only by the list item mouse and key handlers; each write is followed by
        /// SelectedMeetingChanged so the details panel follows it.
        /// </summary>
        public Meeting SelectedMeeting { get; private set; }

        public Guid SelectedMeetingId
        {
            // Guid.Empty stands for "no meeting chosen".
            get { return SelectedMeeting == null ? Guid.Empty : SelectedMeeting.Id; }
        }

        /// <summary>
        /// Reset to Invitation on Loaded and afterwards driven by the mail-type combo box; its
        /// ToString text goes into progress and error messages and into the distribution kind.
        /// </summary>
        public MeetingMailType SelectedMeetingMailType { get; set; }


        private string addressForTestDistribution;

        public string AddressForTestDistribution
        {
            get { return addressForTestDistribution; }
            set { addressForTestDistribution = value; }
        }

        /// <summary>
        /// InitTestGrid resets this to 1; its upper bound comes from the RangeValidationRule that
        /// UpdateMaximumMailValidator adjusts.
        /// </summary>
        private int maximumNoOfMailsForTestDistribution;

        public int MaximumNoOfMailsForTestDistribution
        {
            get { return maximumNoOfMailsForTestDistribution; }
            set { maximumNoOfMailsForTestDistribution = value; }
        }

        public bool HandleCharacteristics
        {
            // Reads the characteristics button's visibility, which InitGui makes Visible only when
            // there is no MailItem, so this is true only in non-Outlook mode once InitGui has run.
            get { return characteristicsButton.Visibility == Visibility.Visible; }
        }

        public System.Net.ICredentials Credentials
        {
            // Resolved on first read: a new ManageCommonSettings fetches the credential cached for
            // SiteCollectionUrl, so that URL must be set first; a null result is fetched again on
            // the next read.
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

        public bool CreateDistribution
        {
            // Passes through the distribution selector's own CreateDistribution choice.
            get { return registerDistributionSelector.CreateDistribution; }
        }

        // methods

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops pending server work before the dialog result is set; the Closing handler calls
            // AbortThreads again, and the IsAlive checks make the second call skip threads that
            // already ended.
            AbortThreads();

            Window.GetWindow(this).DialogResult = false;
            Window.GetWindow(this).Close();
        }

        private void MailOnlyParticipantsWithoutEmailCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as unchecked.
            if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value)
            {
                MailOnlyParticipantsWithoutEmail = true;
            }

            else
            {
                MailOnlyParticipantsWithoutEmail = false;
            }
        }

        private void MeetingMailCaseComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The chosen ComboBoxItem is identified by its XAML Name; a name not listed below
            // leaves SelectedMeetingMailType unchanged.
            var name = (meetingMailCaseComboBox.SelectedItem as ComboBoxItem).Name;

            // Only sets the flag; the meeting list is not refiltered here.
            showSubMeetings = true;

            switch (name)
            {
                case "invitationListItem":
                    SelectedMeetingMailType = MeetingMailType.Invitation;
                    break;

                case "reminderListItem":
                    SelectedMeetingMailType = MeetingMailType.Reminder;
                    break;

                case "notificationListItem":
                    SelectedMeetingMailType = MeetingMailType.Notification;
                    break;

                case "enqueteListItem":
                    SelectedMeetingMailType = MeetingMailType.Enquete;
                    break;

                case "inQueueListItem":
                    SelectedMeetingMailType = MeetingMailType.InQueue;
                    break;

                case "candidateQueueListItem":
                    SelectedMeetingMailType = MeetingMailType.CandidateInQueue;
                    break;
            }

            // The null checks cover calls made while the XAML is still loading, when selection
            // changes can fire before later named elements are assigned.
            if (noOfRegisteredParticipantsLabel != null)
            {
                // Exactly one count label matches each mail type: registered for notification and
                // enquete, unregistered for invitation and reminder, and the two queue counts for
                // their own items. Hidden keeps the layout space.
                noOfRegisteredParticipantsLabel.Visibility = (
                        name == "notificationListItem" ||
                        name == "enqueteListItem"
                    ) ? Visibility.Visible : Visibility.Hidden;
            }

            if (noOfUnregisteredParticipantsLabel != null)
            {
                noOfUnregisteredParticipantsLabel.Visibility = (
                        name == "invitationListItem" ||
                        name == "reminderListItem"
                    ) ? Visibility.Visible : Visibility.Hidden;
            }

            if (noOfInQueueParticipantsLabel != null)
            {
                noOfInQueueParticipantsLabel.Visibility = (
                        name == "inQueueListItem"
                    ) ? Visibility.Visible : Visibility.Hidden;
            }

            if (noOfCandidatesInQueueParticipantsLabel != null)
            {
                noOfCandidatesInQueueParticipantsLabel.Visibility = (
                        name == "candidateQueueListItem"
                    ) ? Visibility.Visible : Visibility.Hidden;
            }

            // The caption beside the count follows the same grouping, so invitation and reminder
            // share one text and notification and enquete share another.
            if (noLabel != null)
            {
                switch (name)
                {
                    case "invitationListItem":
                    case "reminderListItem":
                        noLabel.Content = Properties.Resources.SelectMeetingWindow_noLabelInvitation_label;
                        break;
                    case "notificationListItem":
                    case "enqueteListItem":
                        noLabel.Content = Properties.Resources.SelectMeetingWindow_noLabelNofication_label;
                        break;
                    case "inQueueListItem":
                        noLabel.Content = Properties.Resources.SelectMeetingWindow_noLabelInQueue_label;
                        break;
                    case "candidateQueueListItem":
                        noLabel.Content = Properties.Resources.SelectMeetingWindow_noLabelCandidateInQueue_label;
                        break;
                }
            }
                     
            
            // Characteristics are chosen against a type filter (Registration or Enquete) that
            // depends on the mail type, so the old choice is dropped and the button and validator
            // are recalculated for the new type.
            selectedCharacteristics = null;
            EnableCharacteristicButton();
            UpdateMaximumMailValidator();

        }

        /// <summary>
        /// Works only in Outlook mode with a meeting chosen. It takes the count behind the first
        /// visible count label, checked in the order registered, unregistered, in queue,
        /// candidates; the default is 1 when none is visible. For example, Invitation with 12
        /// unregistered participants gives 12: the test grid is shown and at most 12 test mails are
        /// allowed. A count of 0 collapses the test grid and leaves the rule untouched.
        /// </summary>
        private void UpdateMaximumMailValidator()
        {
            if (SelectedMeeting != null && SourceIsOutlook)
            {
                int mailOriginVisibilityValue = 1;

                if (noOfRegisteredParticipantsLabel.Visibility == Visibility.Visible)
                {
                    mailOriginVisibilityValue = SelectedMeeting.NoOfRegisteredParticipants;
                }

                else if (noOfUnregisteredParticipantsLabel.Visibility == Visibility.Visible)
                {
                    mailOriginVisibilityValue = SelectedMeeting.NoOfUnregisteredParticipants;
                }

                else if (noOfInQueueParticipantsLabel.Visibility == Visibility.Visible)
                {
                    mailOriginVisibilityValue = SelectedMeeting.NoOfParticipantsInQueue;
                }

                else if (noOfCandidatesInQueueParticipantsLabel.Visibility == Visibility.Visible)
                {
                    mailOriginVisibilityValue = SelectedMeeting.NoOfParticipantsCandidatesInQueue;
                }

                testGrid.Visibility = (mailOriginVisibilityValue == 0) ? Visibility.Collapsed : Visibility.Visible;

                if (mailOriginVisibilityValue != 0)
                {
                    (BindingOperations.GetBinding(testMaxMailsTextBox, TextBox.TextProperty).ValidationRules.First(vr => vr.GetType().Name == "RangeValidationRule") as RangeValidationRule).MaximumValue = mailOriginVisibilityValue;
                    // Pushes the current text through the binding again so validation reruns
                    // against the new maximum; for example, "20" with a new maximum of 12 becomes
                    // an error that EnableSendButton later reads through Validation.GetHasError.
                    testMaxMailsTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
        }

        /// <summary>
        /// e.Handled stays false, so the list box still moves its own selection; this handler
        /// computes the neighbouring index itself, clamped to the list, so SelectedMeeting follows.
        /// From index 3 of 5, Down gives 4; at 4 it stays 4, and Up from 0 or -1 gives 0.
        /// </summary>
        private void ListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                int selectedIndex = meetingsListBox.SelectedIndex;

                if (e.Key == Key.Up)
                {
                    selectedIndex = (selectedIndex <= 0) ? 0 : selectedIndex - 1;
                }
                else
                {
                    selectedIndex = (selectedIndex == meetingsListBox.Items.Count - 1) ? selectedIndex : selectedIndex + 1;
                }

                SelectedMeeting = meetingsListBox.Items[selectedIndex] as Meeting;
                SelectedMeetingChanged();
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The meeting comes from the clicked item's DataContext; if the sender is not a
            // ListBoxItem, the selection is cleared and the details panel is reset.
            var item = sender as ListBoxItem;

            if (item != null)
            {
                SelectedMeeting = item.DataContext as Meeting;
            }
            else
            {
                SelectedMeeting = null;
            }

            SelectedMeetingChanged();
        }

        private void MeetingsFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowAndFilterMeetings();
        }

        /// <summary>
        /// InitGui runs first because it shows the loading grid and disables the list and send
        /// button that LoadMeetings' callback later enables again.
        /// </summary>
        private void SelectMeetingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitGui();

            SelectedMeetingMailType = MeetingMailType.Invitation;
            showSubMeetings = true;

            LoadMeetings();

            // The stored value is the text written by SendButton_Click from a nullable bool, so a
            // checked box was saved as "True"; any other value leaves the checkbox as the XAML
            // sets it.
            if (manageCommonSettings.GetSettingValue("SendViaSmtpDistribution") == "True")
            {
                smtpDistributionCheckBox.IsChecked = true;
            }

        }
        private void SelectMeetingWindow_Closing(object sender, CancelEventArgs e)
        {
            AbortThreads();
        }

        

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Either path starts a background thread and returns right away, so the settings below
            // are saved before the send or the load has finished, whatever its outcome.
            if (SourceIsOutlook)
            {
                SendMeetingMail();
            }
            else
            {
                LoadMeetingData();
            }

            Utils.SaveDefaultSelectedView(manageCommonSettings, viewComboBox, "Meeting");

            manageCommonSettings.UpdateSettingValue("SendViaSmtpDistribution", 
                smtpDistributionCheckBox.IsChecked.ToString(),true);
        }


        private void ShowOnlyMeetingsWithParticipantsCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // As with the other checkbox, null counts as unchecked; the list is filtered again at
            // once.
            if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value)
            {
                showOnlyMeetingsWithParticipants = true;
            }

            else
            {
                showOnlyMeetingsWithParticipants = false;
            }

            ShowAndFilterMeetings();
        }

        private void ViewComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection (index -1), SelectedView keeps its previous value.
            if ((sender as ComboBox).SelectedIndex != -1)
            {
                var viewDetail = (sender as ComboBox).SelectedItem as ViewDetail;

                SelectedView = viewDetail.View;
            }

            // In non-Outlook mode the view's columns are fetched to learn whether it has an
            // "ObjectId" column, which decides whether characteristics can be picked.
            if (HandleCharacteristics)
            {
                LoadViewDetails(SelectedView);
            }

            EnableSendButton();
        }

        private void CharacteristicsButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only with a meeting chosen, so SelectedMeeting.Id is available
            // here; the current selection is passed in so the dialog opens with it.
            var characteristicsWindow = new SelectCharacteristicWindow("Welrero.CommunicationCentre.Application.BusinessObjects.Meeting");
            characteristicsWindow.AdministrationIdToFilter = this.AdministrationIdToFilter;
            characteristicsWindow.SiteCollectionUrl = this.SiteCollectionUrl;
            characteristicsWindow.ObjectIdToDetermineCharacteristics = this.SelectedMeeting.Id;
            characteristicsWindow.SelectedCharacteristicDetails = this.selectedCharacteristics;

            // Notification filters characteristics on "Registration" and enquete on "Enquete";
            // other mail types leave the filter as the dialog's default, although
            // EnableCharacteristicButton only enables the button for these two.
            if (notificationListItem.IsEnabled && notificationListItem.IsSelected)
            {
                characteristicsWindow.CharacteristicTypeToFilterOn = "Registration";
            }
            else if (enqueteListItem.IsEnabled && enqueteListItem.IsSelected)
            {
                characteristicsWindow.CharacteristicTypeToFilterOn = "Enquete";
            }

            var dialogresult = characteristicsWindow.ShowDialog();

            // Only OK copies the selection and date back; cancelling keeps whatever was chosen
            // before.
            if (dialogresult.HasValue && dialogresult.Value)
            {
                this.selectedCharacteristics = characteristicsWindow.SelectedCharacteristicDetails;
                this.selectedDateForFilteringCharacteristics = characteristicsWindow.SelectedDateForFiltering;
            }
        }

        private void TestMailingCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Shows or hides the address and maximum inputs together, tells the selector it is a
            // test run and rechecks the send button, since those inputs are validated only while
            // this box is checked.
            var isTestCase = (sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value;
            testAddressLabel.Visibility = isTestCase ? Visibility.Visible : Visibility.Collapsed;
            testAddressTextBox.Visibility = isTestCase ? Visibility.Visible : Visibility.Collapsed;
            testMaxMailsLabel.Visibility = isTestCase ? Visibility.Visible : Visibility.Collapsed;
            testMaxMailsTextBox.Visibility = isTestCase ? Visibility.Visible : Visibility.Collapsed;

            registerDistributionSelector.TestDistribution = isTestCase;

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

        private void TestMaxMailsTextBoxReminderTextBlock_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit: "7" passes, while "a" or "-" is
            // swallowed by setting Handled.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void RegisterDistributionSelector_PortalStructureError(object sender, Exception e)
        {
            this.ShowException(Properties.Resources.DossierSelectionPF_PortalError, e);
        }

        private void RegisterDistributionSelector_DistributionChoiceChanged(object sender, WccRegisterDistributionSelector.DistributionChoiceEventArgs e)
        {
            // The selector reports its choices as event data; they are copied into the properties
            // that EnableSendButton and SendMeetingMail read.
            this.SaveToDossier = e.SaveToDossiersChecked;
            this.SaveToRelationDossier = e.SaveToRelationChecked;
            Uri selectedUri = null;
            // An empty path or one that Uri cannot parse both leave SaveToSubjectDossierPath null,
            // which the send path treats as "no subject dossier".
            try
            {
                if (!String.IsNullOrEmpty(e.SaveToSubjectDossierPath))
                {
                    selectedUri = new Uri(e.SaveToSubjectDossierPath);
                }
            }
            catch { }

            this.SaveToSubjectDossierPath = selectedUri;

            EnableSendButton();
        }


        public Uri SaveToSubjectDossierPath { get; private set; }

        public bool SaveToDossier { get; private set; }

        public bool SaveToRelationDossier { get; private set; }


        // helper methods

        internal void AbortThreads()
        {
            if (loadMeetingThread != null && loadMeetingThread.IsAlive)
            {
                loadMeetingThread.Abort();
            }

            if (sentMeetingMailThread != null && sentMeetingMailThread.IsAlive)
            {
                sentMeetingMailThread.Abort();
            }

            if (loadDataThread != null && loadDataThread.IsAlive)
            {
                loadDataThread.Abort();
            }

            if (loadViewsThread != null && loadViewsThread.IsAlive)
            {
                loadViewsThread.Abort();
            }

            if (loadViewsDetailsThread != null && loadViewsDetailsThread.IsAlive)
            {
                loadViewsDetailsThread.Abort();
            }
        }

        /// <summary>
        /// Combines four conditions. The test address and test maximum must pass validation only
        /// when test mailing is checked in Outlook mode. The meeting must have at least one
        /// participant of any kind, and outside Outlook mode a view must be selected. When saving
        /// to a dossier, either the relation dossier or a subject path must be chosen. For example,
        /// SaveToDossier true with no relation and a null path keeps the button disabled.
        /// </summary>
        private void EnableSendButton()
        {
            bool distTestCaseFilled = (testMailingCheckBox.IsChecked.HasValue
                                     && testMailingCheckBox.IsChecked.Value
                                     && SourceIsOutlook)
                                     ? !Validation.GetHasError(testAddressTextBox)
                                     : true;

            bool distTestMaxMailsFilled = (testMailingCheckBox.IsChecked.HasValue
                                     && testMailingCheckBox.IsChecked.Value
                                     && SourceIsOutlook)
                                     ? !Validation.GetHasError(testMaxMailsTextBox)
                                     : true;

            var hasParticipants = false;

            if (SelectedMeeting != null)
            {
                if (SelectedMeeting.NoOfRegisteredParticipants > 0 ||
                    SelectedMeeting.NoOfUnregisteredParticipants > 0 ||
                    SelectedMeeting.NoOfParticipantsInQueue > 0 ||
                    SelectedMeeting.NoOfParticipantsCandidatesInQueue > 0)
                {
                    // Outside Outlook mode the view is what LoadMeetingData exports, so a meeting
                    // with participants still needs a non-empty SelectedView.
                    hasParticipants = SourceIsOutlook ? true : !String.IsNullOrEmpty(SelectedView);
                }
            }

            var distributionOptionsAvailable = false;

            // Not saving to a dossier needs no further choice; saving needs a target.
            if (this.SaveToDossier)
            {
                if (this.SaveToRelationDossier || this.SaveToSubjectDossierPath != null)
                {
                    distributionOptionsAvailable = true;
                }
            }
            else
            {
                distributionOptionsAvailable = true;
            }


            sendButton.IsEnabled = hasParticipants && distributionOptionsAvailable && distTestCaseFilled && distTestMaxMailsFilled ;
        }

        private void EnableCharacteristicButton()
        {
            if (characteristicsButton != null)
            {
                // Requires an ObjectId column in the view, a meeting with at least one
                // characteristic, and notification or enquete both enabled and selected.
                characteristicsButton.IsEnabled = selectedViewHasObjectIdColumn
                           && SelectedMeeting != null
                           && SelectedMeeting.NoOfCharacteristics > 0
                           && ((notificationListItem.IsEnabled && notificationListItem.IsSelected) || 
                               (enqueteListItem.IsEnabled && enqueteListItem.IsSelected));
            }
        }

        private void InitGui()
        {
            // init text
            Title = Properties.Resources.SelectMeetingWindow_WindowTitle;
            titleLabel.Content = Properties.Resources.SelectMeetingWindow_titlelabel;
            meetingLabel.Content = Properties.Resources.SelectMeetingWindow_meetinglabel;

            // init messagetypes
            invitationListItem.Content = Properties.Resources.SelectMeetingWindow_invitation;
            notificationListItem.Content = Properties.Resources.SelectMeetingWindow_notification;
            reminderListItem.Content = Properties.Resources.SelectMeetingWindow_reminder;
            enqueteListItem.Content = Properties.Resources.SelectMeetingWindow_enquete;
            inQueueListItem.Content = Properties.Resources.SelectMeetingWindow_InQueue;
            candidateQueueListItem.Content = Properties.Resources.SelectMeetingWindow_CandidateInQueue;

            // init buttons
            sendButton.Content = (SourceIsOutlook == true ? Properties.Resources.SelectMeetingWindow_sendButton : Properties.Resources.OkButton);
            cancelButton.Content = Properties.Resources.CancelButton;
            loadingLabel.Content = Properties.Resources.DLWindow_LoadingLabel;
            meetingdetailsLabel.Content = Properties.Resources.SelectMeetingWindow_meetingdetails_Label;
            mailtypeLabel.Content = Properties.Resources.SelectMeetingWindow_mailtype_Label;

            progressLabel.Content = "";
            selectViewLabel.Content = Properties.Resources.SelectMeetingWindow_selectViewLabel;
            //vullen meetingdetails
            nameLabel.Content = Properties.Resources.SelectMeetingWindow_nameContent_label;
            noLabel.Content = Properties.Resources.SelectMeetingWindow_noLabelInvitation_label;
            dateLabel.Content = Properties.Resources.SelectMeetingWindow_dateContent_label;
            starttimeLabel.Content = Properties.Resources.SelectMeetingWindow_starttimeContent_label;
            endtimeLabel.Content = Properties.Resources.SelectMeetingWindow_endtimeContent_label;
            startdateregistrationLabel.Content = Properties.Resources.SelectMeetingWindow_startdateregistrationContent_label;
            enddateregistrationLabel.Content = Properties.Resources.SelectMeetingWindow_enddateregistrationContent_label;

            serverDistributionReminderTextBlock.Text = Properties.Resources.ServerDistribution_ReminderLabel;

            mailOnlyParticipantsWithoutEmailCheckBox.Content = Properties.Resources.ServerDistribution_mailOnlyParticipantsWithoutEmailCheckBox;
            showOnlyMeetingsWithParticipantsCheckBox.Content = Properties.Resources.ServerDistribution_showOnlyMeetingsWithParticipantsCheckBox;
            characteristicsButton.Content = Properties.Resources.DLWindow_characteristicsButton;
            noOfCharacteristicsLabel.Content = Properties.Resources.SelectMeetingWindow_noOfCharacteristics_label;

            characteristicsButtonToolTipTitle_TextBlock.Text = Properties.Resources.SelectMeetingWindow_characteristicsButtonToolTipTitle_TextBlock;
            descriptionTextBlock.Text = Properties.Resources.SelectMeetingWindow_descriptionTextBlock;
            characteristicsButtonToolTipDescription_TextBlock.Text = Properties.Resources.SelectMeetingWindow_characteristicsButtonToolTipDescription_TextBlock;
            
            // show elements depending on source
            reminderGrid.Visibility = (Mailitem == null) ? Visibility.Collapsed : Visibility.Visible;
            
            // Hidden until SelectedMeetingChanged decides whether it applies.
            mailOnlyParticipantsWithoutEmailCheckBox.Visibility = Visibility.Collapsed;

            // Views are irrelevant when sending mail, so their picker is hidden in Outlook mode.
            if (SourceIsOutlook)
            {
                selectViewTitleStackPanel.Visibility = Visibility.Hidden;
                viewComboBox.Visibility = Visibility.Hidden;
            }
            
            // Visible only without a MailItem; HandleCharacteristics reads this visibility to know
            // the mode.
            characteristicsButton.Visibility = (Mailitem == null) ? Visibility.Visible : Visibility.Collapsed ;

            // No mail type is offered until a meeting is chosen; SelectedMeetingChanged makes the
            // matching ones visible.
            invitationListItem.Visibility = Visibility.Collapsed;
            reminderListItem.Visibility = Visibility.Collapsed;
            notificationListItem.Visibility = Visibility.Collapsed;
            enqueteListItem.Visibility = Visibility.Collapsed;
            candidateQueueListItem.Visibility = Visibility.Collapsed;
            inQueueListItem.Visibility = Visibility.Collapsed;

            messageTypeStackPanel.Visibility = Visibility.Collapsed;
            selectViewStackPanel.Visibility = Visibility.Collapsed;
            
            meetingMailCaseTitleStackPanel.Visibility = Visibility.Hidden;

            //invullen default waarden
            meetingsListBox.IsEnabled = false;
            sendButton.IsEnabled = false;
            rightColumn.Visibility = Visibility.Hidden;

            loadingGrid.Visibility = Visibility.Visible;

            // Both helpers branch on SourceIsOutlook, and InitDossiersgrid reads Credentials, so
            // SiteCollectionUrl and the administration settings must be set before the window
            // loads.
            InitDossiersgrid();
            InitTestGrid();
        }

        private void InitDossiersgrid()
        {
            // The distribution and dossier options exist only in Outlook mode.
            recordDistributionGrid.Visibility = SourceIsOutlook ? Visibility.Visible : Visibility.Collapsed;

            if (SourceIsOutlook)
            {
                recordLabel.Content = Properties.Resources.ServerDistribution_recordLabel;

                registerDistributionSelector.Credentials = this.Credentials;
                registerDistributionSelector.SiteCollectionUrl = this.SiteCollectionUrl;
                registerDistributionSelector.AdministrationIdToFilter = this.AdministrationIdToFilter;
                registerDistributionSelector.SetCulture(Properties.Settings.Default.UsedCulture);
                // Both selector events are subscribed here; the choice-changed handler keeps the
                // SaveTo properties and the send button in step with the selector.
                registerDistributionSelector.PortalStructureError += new WccRegisterDistributionSelector.PortalStructureEventHandler(RegisterDistributionSelector_PortalStructureError);
                registerDistributionSelector.DistributionChoiceChanged += new WccRegisterDistributionSelector.DistributionEventHandler(RegisterDistributionSelector_DistributionChoiceChanged);
                // Mailitem is non-null in this branch, so the file name proposed for the dossier
                // is the mail subject.
                registerDistributionSelector.FileName = Mailitem != null ? Mailitem.Subject : string.Empty;
                // Enabled by SelectedMeetingChanged once a meeting is chosen.
                registerDistributionSelector.IsEnabled = false;
            }

        }

        private void InitTestGrid()
        {
            // Kept collapsed until UpdateMaximumMailValidator finds a non-zero participant count
            // for the chosen mail type.
            testGrid.Visibility = Visibility.Collapsed;

            if (SourceIsOutlook)
            {
                testMailingCheckBox.Content = Properties.Resources.ServerDistribution_TestMailingCheckBox;
                testAddressLabel.Content = Properties.Resources.ServerDistribution_TestAddressLabel;
                testMaxMailsLabel.Content = Properties.Resources.ServerDistribution_TestMaxMailsLabel;

                testAddressLabel.Visibility = Visibility.Collapsed;
                testAddressTextBox.Visibility = Visibility.Collapsed;
                testMaxMailsLabel.Visibility = Visibility.Collapsed;
                testMaxMailsTextBox.Visibility = Visibility.Collapsed;

                // Defaults: no test address and at most one test mail.
                this.AddressForTestDistribution = "";
                this.MaximumNoOfMailsForTestDistribution = 1;

                // init waarden
                testMaxMailsTextBox.Text = "1";

                // update bindings
                testAddressTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Pushing both texts through their bindings runs validation on the defaults, so
                // EnableSendButton sees the correct error state before the user types anything.
                testMaxMailsTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            }
        }

        /// <summary>
        /// Fetches the meeting's participant view on a background thread and writes it to the
        /// worksheet or through AddDataWord, then closes the dialog with a true result. The helper
        /// delegates let the thread update the loading text and the dialog result on the UI thread.
        /// </summary>
        private void LoadMeetingData()
        {
            loadingGrid.Visibility = Visibility.Visible;

            ThreadStart workThreadFunc = new ThreadStart(delegate
            {
                Action<string> setText = delegate (string t)
                {
                    loadingTextBlock.Text = t;
                };

                Action<bool> onReturn = delegate (bool b)
                {
                    DialogResult = b;
                };

                string iniString = Properties.Resources.SelectMeetingWindow_LoadingMeetingDetails;

                Dispatcher.Invoke(setText, new object[] { iniString });

                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                    
                        // The administration object is sent with its default id unless
                        // MultiAdministration is "multiple"; MultiAdministration must be non-null
                        // because ToLower is called on it.
                        Welrero.CommunicationCentre.WebClients.MeetingServiceWS.Administration administration = new Administration();

                        if (MultiAdministration.ToLower() == "multiple")
                        {
                            administration.Id = AdministrationIdToFilter;
                        }

                        DataTable view = null;
                        // A non-empty characteristics choice uses the characteristics query,
                        // passing only the characteristic names and, when no filter date was
                        // chosen, DateTime.MinValue.
                        if (selectedCharacteristics != null && selectedCharacteristics.Count > 0)
                        {
                            view = client.MeetingService.GetViewWithCharacterictics(SelectedMeeting, SelectedView, SelectedMeetingMailType, MailOnlyParticipantsWithoutEmail, administration,selectedCharacteristics.Select(detail => detail.Name).ToArray(), !selectedDateForFilteringCharacteristics.HasValue ? DateTime.MinValue : selectedDateForFilteringCharacteristics.Value);
                        }
                        else
                        {
                            view = client.MeetingService.GetView(SelectedMeeting, SelectedView, SelectedMeetingMailType, MailOnlyParticipantsWithoutEmail, administration);
                            // The ObjectId column is removed from the plain view before export;
                            // the primary key is cleared first because a DataTable does not allow
                            // removing a column that is part of its primary key.
                            if (view.Columns.Contains("ObjectId"))
                            {
                                view.PrimaryKey = null;
                                view.Columns.Remove("ObjectId");
                            }
                        }
                    

                        var progressLabelText = SelectedMeeting.Name;

                        // A worksheet given at construction receives the rows; otherwise
                        // AddDataWord produces a file, and its path is stored in FileLocation for
                        // the caller.
                        if (ActiveWorksheet != null)
                        {
                            Utils.AddDataExcel(Dispatcher, setText, view, ActiveWorksheet, progressLabelText, iniString);
                        }
                        else
                        {
                            FileLocation = Utils.AddDataWord(Dispatcher, setText, view, progressLabelText, iniString);
                        }

                        if (ActiveWorksheet == null && !File.Exists(FileLocation))
                        {
                            Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectMeetingWindow_UnknownError, null);
                        }

                        // Setting DialogResult on the UI thread ends the modal dialog with a
                        // positive result.
                        Dispatcher.Invoke(onReturn, new object[] { true });
                    }

                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    // On failure the error is shown over the loading grid, the details group is
                    // hidden and the error is logged under the method's name.
                    Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                    Dispatcher.Invoke(GlobalResources.HideUIElement, meetingDetailsGroupBox);
                    Utils.LogMessage(this.SiteCollectionUrl, "", "SelectMeetingWindow", "LoadMeetingData: " + Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                }
            });

            loadDataThread = new Thread(workThreadFunc);
            loadDataThread.Start();

        }

        private void LoadMeetings()
        {
            // Runs on the UI thread. A non-empty result replaces allLoadedMeetings sorted by Date;
            // an empty or null result keeps the previous value, so the list stays empty on the
            // first load. The list is then enabled, and in non-Outlook mode LoadViews takes over
            // hiding the loading grid.
            Action<List<Meeting>> OnFinished = delegate (List<Meeting> meetings)
            {
                if (meetings != null && meetings.Count > 0)
                {
                    allLoadedMeetings = meetings.OrderBy(m => m.Date).ToList();

                }

                ShowAndFilterMeetings();

                //invullen default waarden
                meetingsListBox.IsEnabled = true;
                rightColumn.Visibility = Visibility.Hidden;

                if (!SourceIsOutlook)
                {
                    LoadViews();
                }
                else
                {
                    loadingGrid.Visibility = Visibility.Hidden;
                }
            };

            this.progressLabel.Content = Properties.Resources.SelectMeetingWindow_progressLabel;
            loadingGrid.Visibility = Visibility.Visible;

            // invullen meetingListBox
            meetingsListBox.Items.Clear();

            ThreadStart workerFunc = new ThreadStart(() =>
            {
                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        // Meetings are requested for the administration filter; ToList
                        // materialises the result before it is handed to the UI thread.
                        var meetings = client.MeetingService.GetMeetings(FetchMeetingAction.EnquetesAndRegistrationsAndMeetingDistributions,true,AdministrationIdToFilter).ToList();
                        this.Dispatcher.Invoke(OnFinished, new object[] { meetings });
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectMeetingWindow_LoadError, ex);
                    this.Dispatcher.Invoke(GlobalResources.setUIElementEnabled, this.sendButton);
                    Utils.LogMessage(this.SiteCollectionUrl, "", "SelectMeetingWindow", "LoadMeetings: " + Properties.Resources.SelectMeetingWindow_LoadError, ex);
                }
            });
            // The thread is stored so AbortThreads and the LoadViews finally block can check it.
            loadMeetingThread = new Thread(workerFunc);
            loadMeetingThread.Start();
        }

        private void LoadViews()
        {
            // Runs on the UI thread. With at least one view, the first is selected and
            // SelectedView is set, and then the saved default for "Meeting" may replace that
            // selection. Each selection change also runs ViewComboBox_SelectionChanged, which
            // starts LoadViewDetails in non-Outlook mode.
            Action<List<ViewDetail>> onFinished = delegate (List<ViewDetail> views)
            {
                if (views != null)
                {
                    viewComboBox.ItemsSource = views;

                    
                    if (views.Count > 0)
                    {
                        viewComboBox.SelectedIndex = 0;
                        SelectedView = (viewComboBox.SelectedItem as ViewDetail).View;

                        viewComboBox.IsEnabled = true;

                        // standaard de geselecteerde view uit de instellingen overnemen
                        Utils.LoadDefaultSelectedView(manageCommonSettings, viewComboBox, "Meeting");
                    }
                }
            };

            this.progressLabel.Content = Properties.Resources.SelectMeetingWindow_progressLabel_views;

            ThreadStart workThreadFunc = new ThreadStart(() =>
            {
                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);

                        // load views
                        var views = client.ExportService.GetSqlFunctionsForViews("Welrero.CommunicationCentre.Application.BusinessObjects.Participant");
                        List<ViewDetail> loadedViews = new List<ViewDetail>();
                        views.ToList().ForEach(view =>
                        {
                            loadedViews.Add(new ViewDetail(view));
                            return;
                        });

                        this.Dispatcher.Invoke(onFinished, loadedViews);
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, meetingDetailsGroupBox);
                    // After a failure the send button is explicitly disabled, since no view can be
                    // chosen.
                    this.Dispatcher.Invoke(GlobalResources.setUIElementEnabled, sendButton, false);
                    Utils.LogMessage(this.SiteCollectionUrl, "", "SelectMeetingWindow", "LoadViews: " + Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                }
                finally
                {
                    // The loading grid is hidden here only when the meetings thread is no longer
                    // alive.
                    if (loadMeetingThread != null && !loadMeetingThread.IsAlive)
                    {
                        this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingGrid);
                    }
                }
            });
            loadViewsThread = new Thread(workThreadFunc);
            loadViewsThread.Start();
        }

        private void LoadViewDetails(string view)
        {
            // Runs on the UI thread: hides the loading grid, records whether the view has an
            // ObjectId column and recalculates the characteristics button. On an error this
            // callback never runs, so the previous flag value stays.
            Action<List<string>> onFinished = delegate (List<string> viewColumns)
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                selectedViewHasObjectIdColumn = viewColumns.Contains("ObjectId");
                EnableCharacteristicButton();
            };

            this.progressLabel.Content = Properties.Resources.SelectMeetingWindow_progressLabel_views;

            ThreadStart workThreadFunc = new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);
                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        // The columns are requested for SelectedView as it stands when the thread
                        // runs.
                        var viewColumns = client.ExportService.GetSqlViewColumns(SelectedView);
                        this.Dispatcher.Invoke(onFinished, viewColumns.ToList());
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    // The error text is formatted with the view name and the exception message,
                    // and the same text is logged.
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid,
                                          String.Format(Properties.Resources.SelectDistributionListWindow_LoadViewsDetailsError, SelectedView, ex.Message), ex);
                    Utils.LogMessage(this.SiteCollectionUrl, "Unknown", "SelectMeetingWindow", "LoadViewDetails: " + String.Format(Properties.Resources.SelectDistributionListWindow_LoadViewsDetailsError, SelectedView, ex.Message), ex);
                }
            });
            loadViewsDetailsThread = new Thread(workThreadFunc);
            loadViewsDetailsThread.Start();
        }
        /// <summary>
        /// Chains three lazy filters over the full list: top-level meetings only while
        /// showSubMeetings is false, a case-insensitive substring match on Name (for example,
        /// "board" matches "Annual BOARD review"), and, when that box is checked, NoOfParticipants
        /// above zero. The result is bound sorted by Date.
        /// </summary>
        private void ShowAndFilterMeetings()
        {
            if (allLoadedMeetings != null)
            {
                var meetings = allLoadedMeetings as IEnumerable<Meeting>;

                var filterTextBox = meetingsFilterTextBox.Text;

                if (!showSubMeetings)
                {
                    meetings = meetings.Where(m => m.ParentMeetingId == Guid.Empty);
                }

                if (!String.IsNullOrEmpty(filterTextBox))
                {
                    meetings = meetings.Where(m => m.Name.ToLower().Contains(filterTextBox.ToLower()));
                }

                if (showOnlyMeetingsWithParticipants)
                {
                    meetings = meetings.Where(m => m.NoOfParticipants > 0);
                }

                meetingsListBox.ItemsSource = meetings.OrderBy(m => m.Date);

                // The previous meeting is reselected in the list if it passes the filters;
                // otherwise the list selection is cleared. Either way SelectedMeeting itself is
                // set only by the item event handlers.
                if (SelectedMeeting != null && meetings.Contains(SelectedMeeting))
                {
                    meetingsListBox.SelectedItem = SelectedMeeting;
                }

                else
                {
                    meetingsListBox.SelectedIndex = -1;
                }
            }
        }

        private void SendMeetingMail()
        {
            // Both checkboxes are read here on the UI thread, before the worker starts, because
            // WPF controls cannot be read from another thread.
            var isTestCase = (testMailingCheckBox.IsChecked.HasValue && testMailingCheckBox.IsChecked.Value);

            var sendViaSmtpDistribution = (smtpDistributionCheckBox.IsChecked.HasValue && smtpDistributionCheckBox.IsChecked.Value);

            
            // Runs on the UI thread with the address returned by the server. A non-empty address
            // is put into the mail's To field unless To already contains it (case-insensitive);
            // for example, To "a@x; b@y" with "b@y" is left alone, while any other To is replaced
            // entirely. An empty result shows an error, sets DialogResult false and skips the
            // explicit Close.
            Action<string> OnFinished = delegate (string ebriefEmailAddress)
            {
                if (!string.IsNullOrEmpty(ebriefEmailAddress))
                {
                    if (string.IsNullOrEmpty(Mailitem.To) || !Mailitem.To.ToLower().Contains(ebriefEmailAddress.ToLower()))
                    {
                        Mailitem.To = ebriefEmailAddress;
                    }
                }
                else
                {
                    ExceptionWindow.ShowMessage(Properties.Resources.ServerDistribution_sentmailerror);
                }

                Window.GetWindow(this).DialogResult = !string.IsNullOrEmpty(ebriefEmailAddress);

                if (!String.IsNullOrEmpty(ebriefEmailAddress))
                {
                    Window.GetWindow(this).Close();
                }
            };

            // The list and send button are locked and the loading grid is shown while the mail is
            // sent; on failure only the list is enabled again.
            sendButton.IsEnabled = false;
            meetingsListBox.IsEnabled = false;
            loadingGrid.Visibility = Visibility.Visible;
            rightColumn.Visibility = Visibility.Hidden;
            loadingLabel.Content = "";

            progressLabel.Content = String.Format(Properties.Resources.SelectMeetingWindow_progresslabel_sendingmail, SelectedMeetingMailType.ToString());

            ThreadStart workThreadFunc = new ThreadStart(() =>
            {
                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        var administrationId = Guid.Empty;

                        // Same rule as LoadMeetingData: the administration id is sent only in
                        // "multiple" mode, and Guid.Empty otherwise.
                        if (MultiAdministration.ToLower() == "multiple")
                        {
                            administrationId = AdministrationIdToFilter;
                        }

                        // we need to add a unique distinct value, to to status if a mailing is added to SPRegisterActionQueue, and update the status later when the mail is send (this is only ment for server)
                        var distinctUniqueReturnvalue = Guid.NewGuid();

                        // if this is not a smtp distribution than we need to add a distinct sufix to the subject
                        if (!sendViaSmtpDistribution)
                        {
                            // For example, subject "Invite" becomes "Invite##" followed by the
                            // Guid text; this changes the MailItem itself.
                            Mailitem.Subject = Mailitem.Subject + "##" + distinctUniqueReturnvalue.ToString();
                        }

                        TestDetail testDetail = null;

                        // The test-mode notice is shown through the Dispatcher, and the test
                        // detail carries the address and maximum bound to the test text boxes.
                        if (isTestCase)
                        {
                            Dispatcher.Invoke(GlobalResources.ShowMessage, Properties.Resources.SelectMeetingWindow_testcase_msg);

                            testDetail = new Welrero.CommunicationCentre.WebClients.MeetingServiceWS.TestDetail();
                            testDetail.EmailAddress = this.AddressForTestDistribution;
                            testDetail.MaxTestEmails = this.MaximumNoOfMailsForTestDistribution;
                        }

                        if (!sendViaSmtpDistribution)
                        {
                            var distributionChoices = new MeetingDistributionChoices();
                            distributionChoices.SelectedView = SelectedView;
                            distributionChoices.SubjectDossierSavePath = SaveToSubjectDossierPath;
                            // Store location order: the relation dossier wins, then a subject
                            // dossier when a path was parsed, otherwise "None"; the SMTP branch
                            // uses the same rule.
                            distributionChoices.StoreLocation = this.SaveToRelationDossier ? "RelationDossier" : (this.SaveToSubjectDossierPath != null ? "SubjectDossier" : "None");
                            distributionChoices.DistributionKind = SelectedMeetingMailType.ToString();

                            // The meeting service distributes the mail's subject and HTML body for
                            // the meeting and returns the address passed to OnFinished.
                            var id = client.MeetingService.SentMeetingMailMessages(SelectedMeeting.Id, Mailitem.Subject, Mailitem.HTMLBody, administrationId, distributionChoices, testDetail);

                            this.Dispatcher.Invoke(OnFinished, id);
                        }
                        else
                        {
                            var attachments = new Dictionary<string, byte[]>();
                            // Attachments are collected by file name; two attachments with the
                            // same FileName make Dictionary.Add throw, which ends in the catch
                            // below.
                            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in Mailitem.Attachments)
                            {
                                var PR_ATTACH_CONTENT_ID = @"http://schemas.microsoft.com/mapi/proptag/0x37010102";
                                // Reads the attachment property at the constant's schema path
                                // through PropertyAccessor; a value that is not a byte array is
                                // stored as null.
                                var imageArray = attachment.PropertyAccessor.GetProperty(PR_ATTACH_CONTENT_ID) as byte[];
                                attachments.Add(attachment.FileName, imageArray);
                            }

                            var distributionChoices = new Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices();
                            distributionChoices.IsMeetingDistribution = true;
                            // The kind is prefixed with "Meeting", so Invitation becomes
                            // "MeetingInvitation".
                            distributionChoices.DistributionKind = "Meeting" + SelectedMeetingMailType.ToString();
                            distributionChoices.SelectedView = SelectedView;
                            distributionChoices.SubjectDossierSavePath = SaveToSubjectDossierPath;
                            distributionChoices.StoreLocation = this.SaveToRelationDossier ? "RelationDossier" : (this.SaveToSubjectDossierPath != null ? "SubjectDossier" : "None");

                            Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail testMailTest = null;

                            if (isTestCase)
                            {
                                testMailTest = new Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail();
                                testMailTest.EmailAddress = this.AddressForTestDistribution;
                                testMailTest.MaxTestEmails = this.MaximumNoOfMailsForTestDistribution;
                            }

                            // The SMTP distribution goes to the single distribution list linked to
                            // the meeting.
                            var ids = new Guid[] {SelectedMeeting.DistributionListId};

                            var outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                            // The sender name and address come from the Exchange user behind the
                            // current Outlook profile.
                            var exchangeUser = outlookApplication.GetNamespace("MAPI").CurrentUser.AddressEntry.GetExchangeUser();
                            distributionChoices.SenderDisplayName = exchangeUser.Name;


                            // The Guid, attachments and test detail go to the distribution
                            // service; the returned value is handled by OnFinished as in the other
                            // branch.
                            var id = client.DistributionService.SendSMTPDistributionMailToLists(ids, exchangeUser.PrimarySmtpAddress, Mailitem.Subject, Mailitem.HTMLBody, distributionChoices, attachments, distinctUniqueReturnvalue, true, testMailTest);
                            this.Dispatcher.Invoke(OnFinished, id);
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    // On failure the error names the mail type, the details group is hidden and
                    // the list is enabled again; the send button stays disabled until the next
                    // meeting selection runs EnableSendButton.
                    var errmsg = String.Format(Properties.Resources.SelectMeetingWindow_sentmail_error, SelectedMeetingMailType.ToString());
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, errmsg, ex);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.meetingDetailsGroupBox);
                    this.Dispatcher.Invoke(GlobalResources.setUIElementEnabled, this.meetingsListBox, true);
                    Utils.LogMessage(this.SiteCollectionUrl, "", "SelectMeetingWindow", "SentMeetingMail: " + errmsg, ex);

                }
            });
            sentMeetingMailThread = new Thread(workThreadFunc);
            sentMeetingMailThread.Start();
        }

        private void SelectedMeetingChanged()
        {
            //vullen meetingdetails
            if (SelectedMeeting != null)
            {
                // Fields holding DateTime.MinValue show "-"; others use the dd-MM-yyyy date format
                // and the HH:mm time format.
                dateContentLabel.Content = SelectedMeeting.Date == DateTime.MinValue ? "-" : SelectedMeeting.Date.ToString("dd-MM-yyyy");
                starttimeContentLabel.Content = SelectedMeeting.StartTime == DateTime.MinValue ? "-" : SelectedMeeting.StartTime.ToString("HH:mm");
                endtimeContentLabel.Content = SelectedMeeting.EndTime == DateTime.MinValue ? "-" : SelectedMeeting.EndTime.ToString("HH:mm");

                // A sub-meeting offers only notification and enquete; enquete stays selected if it
                // already was, otherwise notification is selected.
                if (SelectedMeeting.ParentMeetingId != Guid.Empty)
                {
                    invitationListItem.Visibility = Visibility.Collapsed;
                    reminderListItem.Visibility = Visibility.Collapsed;
                    notificationListItem.Visibility = Visibility.Visible;
                    enqueteListItem.Visibility = Visibility.Visible;

                    if (!enqueteListItem.IsSelected)
                    {
                        notificationListItem.IsSelected = true;
                    }
                }
                else
                {
                    // A top-level meeting offers invitation and reminder only with unregistered
                    // participants and notification and enquete only with registered ones;
                    // invitation is preselected when offered, then notification, and with neither
                    // the selection is left unchanged.
                    invitationListItem.Visibility = (SelectedMeeting.NoOfUnregisteredParticipants == 0) ? Visibility.Collapsed : Visibility.Visible;
                    reminderListItem.Visibility = (SelectedMeeting.NoOfUnregisteredParticipants == 0) ? Visibility.Collapsed : Visibility.Visible;
                    notificationListItem.Visibility = (SelectedMeeting.NoOfRegisteredParticipants == 0) ? Visibility.Collapsed : Visibility.Visible;
                    enqueteListItem.Visibility = (SelectedMeeting.NoOfRegisteredParticipants == 0) ? Visibility.Collapsed : Visibility.Visible;

                    if (invitationListItem.Visibility == Visibility.Visible)
                    {
                        invitationListItem.IsSelected = true;
                    }
                    else if (notificationListItem.Visibility == Visibility.Visible)
                    {
                        notificationListItem.IsSelected = true;
                    }
                }

                // Queue items depend only on their counts and are never preselected.
                inQueueListItem.Visibility = (SelectedMeeting.NoOfParticipantsInQueue > 0) ? Visibility.Visible : Visibility.Collapsed;
                candidateQueueListItem.Visibility = (SelectedMeeting.NoOfParticipantsCandidatesInQueue > 0) ? Visibility.Visible : Visibility.Collapsed;
                // Characteristics belong to one meeting, so a new meeting starts without any.
                selectedCharacteristics = null;

                detailsGrid.DataContext = SelectedMeeting;
                messageTypeStackPanel.Visibility = Visibility.Visible;
                selectViewStackPanel.Visibility = SourceIsOutlook ? Visibility.Collapsed : Visibility.Visible;
                // The details column appears only once a meeting is chosen; the validator is then
                // updated for the preselected mail type.
                rightColumn.Visibility = Visibility.Visible;

                UpdateMaximumMailValidator();
            }
            else
            {
                detailsGrid.DataContext = null;
                invitationListItem.Visibility = Visibility.Collapsed;
                reminderListItem.Visibility = Visibility.Collapsed;
                notificationListItem.Visibility = Visibility.Collapsed;
                enqueteListItem.Visibility = Visibility.Collapsed;
                inQueueListItem.Visibility = Visibility.Collapsed;
                candidateQueueListItem.Visibility = Visibility.Collapsed;
                messageTypeStackPanel.Visibility = Visibility.Collapsed;
                selectViewStackPanel.Visibility = Visibility.Collapsed;
                rightColumn.Visibility = Visibility.Hidden;
            }

            // Dossier choices are only possible once a meeting is chosen.
            registerDistributionSelector.IsEnabled = SelectedMeeting != null;

            // show mailingcase title if it has atleast one visible item
            var isVisible = false;
            // The mail-type title appears if at least one item in the combo box is visible.
            foreach (var item in meetingMailCaseComboBox.Items)
            {
                if (((ComboBoxItem)item).Visibility == Visibility.Visible)
                {
                    isVisible = true;
                    break;
                }
            };
            meetingMailCaseTitleStackPanel.Visibility = (isVisible) ? Visibility.Visible : Visibility.Hidden;

            // The participants-without-email option is offered only outside Outlook mode and only
            // when some mail type is available; the non-short-circuit & gives the same result as
            // && for these bools.
            mailOnlyParticipantsWithoutEmailCheckBox.Visibility = !SourceIsOutlook & isVisible ? Visibility.Visible : Visibility.Hidden;

            // Overrides the panel visibility set above: the panel stays only if its title or
            // checkbox is visible.
            messageTypeStackPanel.Visibility = (meetingMailCaseTitleStackPanel.Visibility == Visibility.Visible || mailOnlyParticipantsWithoutEmailCheckBox.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;

            // Both buttons depend on the new meeting, its counts and the preselected mail type, so
            // both are recalculated last.
            EnableSendButton();
            EnableCharacteristicButton();
        }

        private void ShowException(string msg)
        {
            // Shows the message without exception details.
            this.ShowException(msg, null);
        }

        private void ShowException(string msg, Exception exception)
        {
            // Shows the message and exception in a modal ExceptionWindow, blocking until it is
            // closed.
            ExceptionWindow win = new ExceptionWindow(msg, exception);
            win.ShowDialog();
        }

        private void smtpDistributionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
