using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;
using Administration = Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Administration;
using Action = System.Action;
using CheckBox = System.Windows.Controls.CheckBox;
using DataTable = System.Data.DataTable;
using Exception = System.Exception;
using ListBox = System.Windows.Controls.ListBox;

namespace BelreLor
{
    public partial class SelectDistributionListWindow : WccWindow
    {
        #region FIELDS

        /// <summary>
        /// Settings store used to save and restore the default view under the "Party" key. Both
        /// constructors create one, and the one-argument constructor replaces the instance made by
        /// the chained default constructor.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;

        /// <summary>
        /// Mirrors of the three filter check boxes. FilterCheckBox_CheckedChanged clears the other
        /// two whenever one is checked, so at most one of these is true at a time.
        /// FilterLoadedListsOnCheckBoxCase reads them whenever filteredList is rebuilt.
        /// </summary>
        private bool showMeetings;
        private bool showInvoices;
        private bool showDenyDuplicateMemberMailings;
        /// <summary>
        /// Set by LoadViewDetails when the selected view has a column named exactly "ObjectId". It
        /// is one of the two conditions that EnableCharacteristicButton checks.
        /// </summary>
        private bool selectedViewHasObjectIdColumn;
        /// <summary>
        /// Characteristics and reference date chosen in SelectCharacteristicWindow. When the list
        /// is non-empty, LoadData sends their names as extra columns to
        /// GetViewsWithCharacteristics. A null date is sent as DateTime.MinValue.
        /// </summary>
        private List<CharacteristicDetail> selectedCharacteristics;
        private DateTime? selectedDateForFilteringCharacteristics;

        private List<Dictionary<string, object>> allList = new List<Dictionary<string, object>>();
        /// <summary>
        /// Full result of the latest list fetch, already sorted. RemoveSelectedDistributionlist
        /// checks it by Id before putting a deselected list back into filteredList.
        /// </summary>
        private List<DistributionList> allLoadedList;
        /// <summary>
        /// allLoadedList after the check-box filters and without the currently selected lists. It
        /// stays null until the first fetch completes, which is why the search-text handler falls
        /// back to allLoadedList.
        /// </summary>
        private List<DistributionList> filteredList;

        /// <summary>
        /// Each field holds the last started job of its kind so AbortThreads can stop it.
        /// loadthread is shared by FetchAllPersonalLists and FetchAllCommomLists, so starting
        /// either fetch aborts a running fetch of the other kind.
        /// </summary>
        private Thread loadDataThread;
        private Thread loadViewsThread;
        private Thread loadthread;
        private Thread detailsThread;

        /// <summary>
        /// Fully qualified business-object type name when the selected lists together contain
        /// exactly one type, otherwise empty. It is passed to SelectCharacteristicWindow, and an
        /// empty value keeps the characteristics button disabled.
        /// </summary>
        private string typeInSelectedDistributionLists = string.Empty;
        /// <summary>
        /// Re-entrancy guard. Setting IsChecked on a sibling check box raises
        /// FilterCheckBox_CheckedChanged again. While this flag is true, those nested calls do
        /// nothing, so only the outer call rebuilds the lists.
        /// </summary>
        private bool filterCheckboxUpdating;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initialiseert een instantie van de <see cref="SelectDistributionListWindow"/> klasse.
        /// </summary>
        public SelectDistributionListWindow()
        {
            InitializeComponent();

            // Sets the resource culture from settings before any resource string is read. InitGui,
            // run on Loaded, fills every caption from these resources.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);

            this.manageCommonSettings = new ManageCommonSettings();
        }

        /// <summary>
        /// Initialiseert een instantie van de <see cref="SelectDistributionListWindow"/> klasse met de Outlook mailitem.
        /// </summary>
        /// <param name="item"></param>
        public SelectDistributionListWindow(object item)
            : this()
        {
            // At most one of the three target properties is set. An item of any other type, or
            // null, leaves all three null; CommunicationChannelName then reports the post channel,
            // and OK takes the data-download path.
            if (item is AppointmentItem)
            {
                AppointmentItem = item as AppointmentItem;
            }
            else if (item is MailItem)
            {
                Mailitem = item as MailItem;
            }
            else if (item is Worksheet)
            {
                ActiveWorksheet = item as Worksheet;
            }

            this.manageCommonSettings = new ManageCommonSettings();
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Geeft de Outlook Mailaanroep terug of stelt deze in.
        /// </summary>
        public MailItem Mailitem { get; set; }

        /// <summary>
        /// Geeft de Outlook Meetingaanroep terug of stelt deze in.
        /// </summary>
        public AppointmentItem AppointmentItem { get; set; }

        /// <summary>
        /// Gets or sets the active worksheet.
        /// </summary>
        /// <value>
        /// The active worksheet.
        /// </value>
        public Worksheet ActiveWorksheet { get; set; }

        /// <summary>
        /// Geeft de geselecteerde lijnen terug.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DistributionList> SelectedDistributionLists { get; set; } = new System.Collections.ObjectModel.ObservableCollection<DistributionList>();

        /// <summary>
        /// Geeft of stelt in of alle partijen zonder bijbehorend post adres gemailed moeten worden.
        /// </summary>
        public bool MailAllMembersWithNoMailingAddress { get; private set; }

        /// <summary>
        /// Geeft of stelt in of de lijst als serverlijst aangemaakt moeten worden.
        /// </summary>
        public bool IsServerDistribution { get; private set; }

        /// <summary>
        /// Geeft of stelt in of dossiers gedetecteerd moeten worden die aangemerkt zijn dat er geen meerdere emails verstuurd mogen worden.
        /// </summary>
        public bool DenyDuplicateMemberMailing { get; private set; }

        /// <summary>
        /// Geeft of er een controle op mailing geblokkeerd overruled moet worden.
        /// </summary>
        public bool OverruleBlockMailing
        {
            get
            {
                // IsChecked is nullable because check boxes can be three-state; an indeterminate
                // state counts as false.
                return overruleBlockMailingCheckBox.IsChecked.HasValue ? overruleBlockMailingCheckBox.IsChecked.Value : false;
            }
        }

        /// <summary>
        /// Reset to false whenever personal lists are reloaded or the deny-duplicate filter is
        /// switched off. LoadData copies the check box value into it just before the download
        /// starts.
        /// </summary>
        public bool OverruleFilterDenyDuplicateMemberMailing { get; set; }

        /// <summary>
        /// Guid.Empty until the caller sets it. It is passed as the administration filter to every
        /// list fetch and, when MultiAdministration is "multiple", wrapped into an Administration
        /// for LoadData.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
        /// <summary>
        /// Gets or sets the administration id to filter.
        /// </summary>
        /// <value>
        /// The administration id to filter.
        /// </value>
        public Guid AdministrationIdToFilter
        {
            get { return _administrationIdToFilter; }
            set { _administrationIdToFilter = value; }
        }

        /// <summary>
        /// Gets or sets the multi administration.
        /// </summary>
        /// <value>
        /// The multi administration.
        /// </value>
        public string MultiAdministration { get; set; }

        /// <summary>
        /// De collectie van de sub-portal <see cref="DistributionList"/> items.
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        private string CommunicationChannelName
        {
            get
            {
                // Maps the target to a channel name: a mail or appointment item gives the email
                // channel; a worksheet alone gives null; no target at all gives the post channel.
                // For example, a worksheet with no Outlook item yields null, which is passed
                // unchanged to the list fetches.
                return Mailitem == null && AppointmentItem == null ?
                    (ActiveWorksheet == null ? Welrero.CommunicationCentre.StaticResources.PostCommunicationChannelName : null) :
                    Welrero.CommunicationCentre.StaticResources.EmailCommunicationChannelName;
            }
        }

        /// <summary>
        /// Geeft in combinatie met de <see cref="CommunicationChannelName"/> aan of het type communicatie
        /// expliciet uitgevoerd moet worden. Met expliciet kan gedacht worden aan het uitsluiten van een DistributionList selectie op
        /// het wel/niet hebben van relevante datums of informatie is b.v. emailadres.
        /// </summary>
        public bool IsExplicitCommunicationChannel { get; set; }

        /// <summary>
        /// Geeft de locatie van het ms word bestand terug indien gebruik gemaakt is 
        /// van de actieve word document optie.
        /// </summary>
        public string DataSourceLocation { get; set; }

        /// <summary>
        /// Geeft de geselecteerde view terug.
        /// </summary>
        public string SelectedView { get; set; }

        /// <summary>
        /// Gets or sets the no of previous selected distribution lists.
        /// </summary>
        /// <value>
        /// The no of previous selected distribution lists.
        /// </value>
        public int NoOfPreviousSelectedDistributionLists { get; set; }

        /// <summary>
        /// Geeft aan of het mogelijk is om op karakteristieken te filteren.
        /// </summary>
        public Boolean HandleCharacteristics
        {
            // Derived from the button's visibility, which InitGui sets to Visible only when
            // Mailitem is null. Appointment, worksheet and no-target dialogs therefore all handle
            // characteristics.
            get { return characteristicsButton.Visibility == Visibility.Visible; }
        }

        #endregion

        #region EVENTHANDLERS

        private void SelectDistributionListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // InitGui must run first: it fills captions, sets default radio buttons and builds the
            // destination combo box that the later steps and handlers rely on.
            this.InitGui();

            // A positive count means lists were already applied to this item earlier. The user is
            // warned, and the existing recipients are cleared so the new selection replaces them
            // rather than being appended.
            if (NoOfPreviousSelectedDistributionLists > 0)
            {
                ExceptionWindow.ShowMessage(Properties.Resources.DossierSelectionPF_ListAlreadyAdded);
                if (this.Mailitem != null)
                {
                    // The chained assignment empties To, CC and BCC in one statement.
                    Mailitem.To = Mailitem.CC = Mailitem.BCC = "";
                }
                if (AppointmentItem != null)
                {
                    // Voor het opruimen van recipients van de meeting hebben we een teller nodig, aangezien het niet meer gedaan kan worden wanneer de collectie leeg is.
                    int count = AppointmentItem.Recipients.Count;
                    // Outlook's Recipients collection is 1-based. Removing from the highest index
                    // down keeps the indexes of the remaining recipients unchanged while the loop
                    // runs.
                    for (int i = count; i >= 1; i--)
                    {
                        AppointmentItem.Recipients.Remove(i);
                    }
                }
            }

            // Views are needed only by LoadData, so they are fetched only when neither a mail nor
            // an appointment item is present.
            if (Mailitem == null && AppointmentItem == null)
            {
                this.LoadViews();
            }

            // Checkradiobtn op tijdelijk
            (personalTemporaryRadioButton.IsChecked) = true;

            // Subscribed at the end of Loaded, so the type lookup in
            // SelectedDistributionLists_CollectionChanged runs only for selection changes made
            // after the window is set up.
            SelectedDistributionLists.CollectionChanged += this.SelectedDistributionLists_CollectionChanged;
        }

        private void SelectDistributionListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Aborts the fetch threads held in fields. The threads started by LoadEmailAdresses
            // and UpdateDistributionLists live in local variables and are not reached here.
            AbortThreads();
        }

        private void LoadTemporaryPersonLists(object sender, System.Windows.RoutedEventArgs e)
        {
            // Switching availability resets the meeting and invoice filters. The deny-duplicate
            // flag is left as it was and still applies to the new lists.
            showMeetings = showInvoices = false;
            // Guards the case where this handler runs before the check boxes have been created.
            if (filterMeetingCheckBox != null)
            {
                filterMeetingCheckBox.IsChecked = false;
                filterInvoiceCheckBox.IsChecked = false;
            }

            // The overrule choice only makes sense together with the deny-duplicate filter, so it
            // is cleared both on the check box and in the property.
            overruleFilterDenyDuplicateMemberMailingCheckBox.IsChecked = false;
            OverruleFilterDenyDuplicateMemberMailing = false;

            // true asks for DistributionListType.Temporary, and onFinished then sorts by
            // StartDate, newest first.
            FetchAllPersonalLists(true, this.AdministrationIdToFilter, this.CommunicationChannelName);
        }

        private void LoadPermanentPersonLists(object sender, System.Windows.RoutedEventArgs e)
        {
            showMeetings = showInvoices = false;
            filterMeetingCheckBox.IsChecked = false;
            filterInvoiceCheckBox.IsChecked = false;

            overruleFilterDenyDuplicateMemberMailingCheckBox.IsChecked = false;
            OverruleFilterDenyDuplicateMemberMailing = false;

            // false asks for DistributionListType.Persistent, and onFinished then sorts by name.
            FetchAllPersonalLists(false, this.AdministrationIdToFilter, this.CommunicationChannelName);
        }

        private void LoadCommonLists(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the two personal-list handlers, this one leaves the overrule check box and
            // property unchanged.
            showMeetings = showInvoices = false;
            filterMeetingCheckBox.IsChecked = false;
            filterInvoiceCheckBox.IsChecked = false;

            FetchAllCommomLists(this.AdministrationIdToFilter, this.CommunicationChannelName);
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MailAllMembersWithNoMailingAddress = false;
            // The property is reset first, so it ends up true only when the matching radio button
            // is definitely checked.
            if (allMembersWithNoMailingAddressRadioButton.IsChecked.HasValue && allMembersWithNoMailingAddressRadioButton.IsChecked.Value)
            {
                MailAllMembersWithNoMailingAddress = true;
            }

            // Outlook targets take the mailing branch. Worksheet and no-target dialogs take the
            // data-download branch below.
            if (Mailitem != null || AppointmentItem != null)
            {
                // Local distribution counts members, may ask for confirmation, and writes the
                // addresses into the item. The window is closed later by LoadEmailAdresses on
                // success, not here.
                if (distributionLocalRadioButton.IsChecked.HasValue && distributionLocalRadioButton.IsChecked.Value)
                {
                    IsServerDistribution = false;
                    this.UpdateDistributionLists(SelectedDistributionLists, MailAllMembersWithNoMailingAddress, mailDestinationComboBox.SelectedValue as string);
                }
                else
                {
                    // Server distribution returns at once with DialogResult true.
                    // IsServerDistribution and DenyDuplicateMemberMailing hold the outcome for
                    // whoever reads them after the dialog closes.
                    IsServerDistribution = true;
                    DenyDuplicateMemberMailing = showDenyDuplicateMemberMailings;

                    DialogResult = true;
                    System.Windows.Window.GetWindow(this).Close();
                }
            }
            else
            {
                // null means no filter on mailing address. The "no mailing address" radio button
                // gives false, the "with mailing address" radio button gives true, and any other
                // choice leaves null.
                bool? withMailingAddress = null;
                // Alle leden zonder bijbehorend postadres is automatisch true
                if (this.MailAllMembersWithNoMailingAddress == true)
                {
                    withMailingAddress = false;
                }
                else if (this.allMembersWithMailingAddressRadioButton.IsChecked.HasValue && this.allMembersWithMailingAddressRadioButton.IsChecked.Value)
                {
                    withMailingAddress = true;
                }

                // Same tri-state mapping for email: "without email" gives false, "with email"
                // gives true, and otherwise null leaves email unfiltered.
                bool? withEmail = null;
                if (this.allMembersWithoutEmailRadioButton.IsChecked.HasValue && this.allMembersWithoutEmailRadioButton.IsChecked.Value)
                {
                    withEmail = false;
                }
                else if (this.allMembersWithEmailRadioButton.IsChecked.HasValue && this.allMembersWithEmailRadioButton.IsChecked.Value)
                {
                    withEmail = true;
                }

                LoadData(withMailingAddress, withEmail);
            }

            //save selectedview
            Utils.SaveDefaultSelectedView(this.manageCommonSettings, viewComboBox, "Party");
        }

        private void DistributionListTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Uses filteredList once a fetch has set it, otherwise the raw list. ToList
            // materialises the matches, so the list box holds a fixed snapshot for the current
            // text.
            distributionListListBox.ItemsSource = FilterListOnTextEnteredInTextBox(filteredList ?? allLoadedList).ToList();
        }

        private void FilterCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (!filterCheckboxUpdating)
            {
                filterCheckboxUpdating = true;
                // Dispatches on the control's XAML name. Each branch reads its own box and, when
                // it is checked, unchecks the other two and clears their flags, so at most one
                // filter is active.
                switch (cb.Name)
                {
                    case "filterMeetingCheckBox":
                        showMeetings = (sender as CheckBox).IsChecked.HasValue ? (sender as CheckBox).IsChecked.Value : false;
                        if (showMeetings)
                        {
                            filterInvoiceCheckBox.IsChecked = false;
                            filterDenyDuplicateMemberMailingCheckBox.IsChecked = false;
                            showInvoices = false;
                            showDenyDuplicateMemberMailings = false;
                        }
                        break;
                    case "filterInvoiceCheckBox":
                        showInvoices = (sender as CheckBox).IsChecked.HasValue ? (sender as CheckBox).IsChecked.Value : false;
                        if (showInvoices)
                        {
                            filterMeetingCheckBox.IsChecked = false;
                            filterDenyDuplicateMemberMailingCheckBox.IsChecked = false;
                            showDenyDuplicateMemberMailings = false;
                            showMeetings = false;
                        }
                        break;
                    case "filterDenyDuplicateMemberMailingCheckBox":
                        showDenyDuplicateMemberMailings = (sender as CheckBox).IsChecked.HasValue ? (sender as CheckBox).IsChecked.Value : false;
                        if (showDenyDuplicateMemberMailings)
                        {
                            filterMeetingCheckBox.IsChecked = false;
                            filterInvoiceCheckBox.IsChecked = false;
                            showMeetings = false;
                            showInvoices = false;
                        }
                        // Toggling the deny-duplicate filter either way empties the selection. The
                        // rebuild further down recomputes filteredList from allLoadedList, so the
                        // cleared lists can reappear in the available list.
                        SelectedDistributionLists.Clear();
                        break;
                }

                // The deny-duplicate filter forces server distribution: the local option is
                // disabled and the server option is checked. Unchecking the filter re-enables
                // local but does not switch the radio buttons back.
                distributionLocalRadioButton.IsEnabled = showDenyDuplicateMemberMailings ? false : true;
                if (showDenyDuplicateMemberMailings) { distributionServerRadioButton.IsChecked = showDenyDuplicateMemberMailings; }

                // The condition is true when a mail item is present, or when neither a mail item
                // nor a worksheet is present, which covers appointment and no-target dialogs. Only
                // a worksheet dialog never shows the image or the overrule check box.
                childImage.Visibility = (Mailitem == null && ActiveWorksheet == null) || Mailitem != null ? (showDenyDuplicateMemberMailings ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
                overruleFilterDenyDuplicateMemberMailingCheckBox.Visibility = (Mailitem == null && ActiveWorksheet == null) || Mailitem != null ? (showDenyDuplicateMemberMailings ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
                if (!showDenyDuplicateMemberMailings)
                {
                    OverruleFilterDenyDuplicateMemberMailing = false;
                    overruleFilterDenyDuplicateMemberMailingCheckBox.IsChecked = false;
                }

                // Rebuilt from allLoadedList, so earlier removals of selected lists are redone by
                // the Id check in FilterListOnMeeting.
                filteredList = FilterLoadedListsOnCheckBoxCase();

                // Unlike the other call sites, this one passes the lazy query without ToList; the
                // list box enumerates it when it rebinds.
                distributionListListBox.ItemsSource = FilterListOnTextEnteredInTextBox(filteredList);
                // Cleared only after all sibling changes, so every nested handler call made above
                // has returned without acting.
                filterCheckboxUpdating = false;
            }
        }

        private void AddDistributionListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // SelectedIndex of -1 means nothing is selected, so the button does nothing without a
            // selection.
            if (distributionListListBox.SelectedIndex != -1)
            {
                DistributionList selectedDistributionList = distributionListListBox.SelectedItem as DistributionList;

                AddSelectedDistributionlist(selectedDistributionList);
            }
        }

        private void RemoveDistributionListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (selectedDistributionListListBox.SelectedIndex != -1)
            {
                DistributionList selectedDistributionList = selectedDistributionListListBox.SelectedItem as DistributionList;

                RemoveSelectedDistributionlist(selectedDistributionList);
            }
        }

        private void DistributionListListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the element under the mouse has a WrapPanel as its visual parent.
            // Double-clicks on anything else in the list box are ignored.
            if (System.Windows.Media.VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource).GetType() == typeof(WrapPanel))
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null && listBox.SelectedIndex != -1)
                {
                    DistributionList selectedDistributionList = listBox.SelectedItem as DistributionList;

                    AddSelectedDistributionlist(selectedDistributionList);
                }
            }
        }

        private void SelectedDistributionListListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same WrapPanel test as for the available list, but a qualifying double-click here
            // removes the list from the selection.
            if (System.Windows.Media.VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource).GetType() == typeof(WrapPanel))
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null && listBox.SelectedIndex != -1)
                {
                    DistributionList selectedDistributionList = listBox.SelectedItem as DistributionList;

                    RemoveSelectedDistributionlist(selectedDistributionList);
                }
            }
        }

        private void ViewComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected, SelectedView keeps its previous value.
            if ((sender as ComboBox).SelectedIndex != -1)
            {
                ViewDetail selectedView = (sender as ComboBox).SelectedItem as ViewDetail;
                SelectedView = selectedView.View;
            }

            // Column details are fetched only when the characteristics button is visible, because
            // they are used only to enable that button.
            if (HandleCharacteristics)
            {
                LoadViewDetails(this.SelectedView);
            }
            EnableOkButton();
        }

        private void CharacteristicsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the characteristic picker for the single type found in the selection and hands
            // over the previous choices so they can be edited. A result other than true keeps the
            // old characteristics and date.
            SelectCharacteristicWindow selectCharacteristicWindow = new SelectCharacteristicWindow(typeInSelectedDistributionLists);
            selectCharacteristicWindow.AdministrationIdToFilter = AdministrationIdToFilter;
            selectCharacteristicWindow.SiteCollectionUrl = SiteCollectionUrl;
            selectCharacteristicWindow.SelectedCharacteristicDetails = selectedCharacteristics;

            if (selectCharacteristicWindow.ShowDialog() == true)
            {
                selectedCharacteristics = selectCharacteristicWindow.SelectedCharacteristicDetails;
                selectedDateForFilteringCharacteristics = selectCharacteristicWindow.SelectedDateForFiltering;
            }
        }

        #endregion

        #region METHOD

        /// <summary>
        /// IsAlive is checked so that threads which have already finished, or were never started,
        /// are skipped.
        /// </summary>
        private void AbortThreads()
        {
            if (loadDataThread != null && loadDataThread.IsAlive)
            {
                loadDataThread.Abort();
            }
            if (loadthread != null && loadthread.IsAlive)
            {
                loadthread.Abort();
            }
            if (loadViewsThread != null && loadViewsThread.IsAlive)
            {
                loadViewsThread.Abort();
            }
            if (detailsThread != null && detailsThread.IsAlive)
            {
                detailsThread.Abort();
            }
        }

        private void AddSelectedDistributionlist(DistributionList selectedDistributionList)
        {
            // The list is added only once. Contains uses the DistributionList type's equality,
            // while the filtering helpers compare by Id.
            if (!SelectedDistributionLists.Contains(selectedDistributionList))
            {
                // Detaching and reattaching ItemsSource around the change makes the list box
                // rebind to the collection.
                selectedDistributionListListBox.ItemsSource = null;
                SelectedDistributionLists.Add(selectedDistributionList);
                selectedDistributionListListBox.ItemsSource = SelectedDistributionLists;

                // The moved list is taken out of filteredList, and the list box is rebound with
                // the current search text still applied.
                if (filteredList.Contains(selectedDistributionList))
                {
                    distributionListListBox.ItemsSource = null;
                    filteredList.Remove(selectedDistributionList);

                    distributionListListBox.ItemsSource = FilterListOnTextEnteredInTextBox(filteredList);
                }

                // With the deny-duplicate filter active, more than one selected list shows the
                // warning. EnableOkButton disables OK in exactly the same case.
                if (showDenyDuplicateMemberMailings && SelectedDistributionLists.Count > 1)
                {
                    warningBorder.Visibility = Visibility.Visible;
                    EnableOkButton();
                }
                else
                {
                    warningBorder.Visibility = Visibility.Hidden;
                    EnableOkButton();
                }
            }
            EnableOkButton();
        }

        private void AskUserToAddAdresses(IEnumerable<DistributionList> distributionLists, bool mailAllMembersWithNoMailingAddress, string mailItemDestination, int totalNoOfMembers)
        {
            // The threshold comes from settings and must be strictly exceeded. With a limit of
            // 500, a total of 500 goes straight on, while 501 prompts. Answering No leaves the
            // window open with nothing written.
            if (totalNoOfMembers > Properties.Settings.Default.LargeListNotice_Number)
            {
                if (MessageBox.Show(Properties.Resources.DLWindow_LargeListselectedWarning, Properties.Resources.DLWindow_LargeListselectedNotice, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    LoadEmailAdresses(distributionLists, mailAllMembersWithNoMailingAddress, mailItemDestination);
                }
            }
            else
            {
                LoadEmailAdresses(distributionLists, mailAllMembersWithNoMailingAddress, mailItemDestination);
            }
        }

        /// <summary>
        /// Looks up the URL only when none was supplied, from the "RecentPortal" setting. The out
        /// flag from Utils.DetermineSiteCollectionUrl is not read. Errors are shown, and the method
        /// then returns false if the URL is still empty.
        /// </summary>
        private bool DetermineSiteCollectionUrl()
        {
            if (string.IsNullOrEmpty(SiteCollectionUrl))
            {
                try
                {
                    ManageCommonSettings manageCommonSettings = new ManageCommonSettings();
                    string portalUri = manageCommonSettings.GetSettingValue("RecentPortal");

                    bool siteCollectionUrlIsUnknown;
                    SiteCollectionUrl = Utils.DetermineSiteCollectionUrl(portalUri, out siteCollectionUrlIsUnknown);
                }
                catch (Exception ex)
                {
                    ExceptionWindow.ShowException(Properties.Resources.PortalUnknownError, ex);
                }
            }

            return !string.IsNullOrEmpty(SiteCollectionUrl);
        }

        private void EnableCharacteristicButton()
        {
            // Both conditions are needed: the view must expose an ObjectId column, and the
            // selected lists must share exactly one type.
            characteristicsButton.IsEnabled = this.selectedViewHasObjectIdColumn == true && string.IsNullOrEmpty(typeInSelectedDistributionLists) == false;
        }

        /// <summary>
        /// Outlook targets need at least one selected list; the other targets also need a view. For
        /// example, a worksheet dialog with two lists but no view keeps OK disabled.
        /// </summary>
        private void EnableOkButton()
        {
            bool isenabled = false;

            if (Mailitem != null || AppointmentItem != null)
            {
                isenabled = SelectedDistributionLists != null && SelectedDistributionLists.Count > 0;
            }
            else
            {
                isenabled = !string.IsNullOrEmpty(SelectedView) && SelectedDistributionLists != null && SelectedDistributionLists.Count > 0;
            }

            // Overrides both cases: with the deny-duplicate filter on, two or more lists always
            // disable OK.
            if (showDenyDuplicateMemberMailings && SelectedDistributionLists.Count > 1)
            {
                isenabled = false;
            }

            okButton.IsEnabled = isenabled;
        }

        private void InitGui()
        {

            this.Title = Properties.Resources.DLWindow_WindowTitle;
            this.headerLabel.Content = Properties.Resources.DLWindow_Title;
            this.descriptionTextBlock.Text = Properties.Resources.DLWindow_Title_Description;
            this.loadingLabel.Content = Properties.Resources.DLWindow_LoadingLabel;
            this.availabilityLabel.Content = Properties.Resources.DLWindow_Availibility;
            this.distributionOptionLabel.Content = Properties.Resources.DLWindow_DistributionType;
            this.personalTemporaryRadioButton.Content = Properties.Resources.DLWindow_Availibility_PersonalTemp;
            this.personalPermanentRadioButton.Content = Properties.Resources.DLWindow_Availibility_PersonalPermanent;
            this.commonRadioButton.Content = Properties.Resources.DLWindow_Availibility_GeneralPermanent;
            this.choiceLabel.Content = Properties.Resources.DLWindow_Choice;
            this.distributionOptionsLabel.Content = Properties.Resources.DLWindow_DistributionOptions;
            this.allMembersWithEmailRadioButton.Content = Properties.Resources.DLWindow_AllMembersWithEmail;
            this.allMembersWithNoMailingAddressRadioButton.Content = Properties.Resources.DLWindow_AllMembersWithNoMailingAddress;
            this.allMembersWithMailingAddressRadioButton.Content = Properties.Resources.DLWindow_AllMembersWithMailingAddress;
            this.allMembersWithoutEmailRadioButton.Content = Properties.Resources.DLWindow_AllMembersWithoutEmail;
            // Outlook targets only offer the email options; the mailing-address and without-email
            // choices are hidden, and "with email" is preselected.
            if (Mailitem != null || AppointmentItem != null)
            {
                this.allMembersWithMailingAddressRadioButton.Visibility = Visibility.Collapsed;
                this.allMembersWithoutEmailRadioButton.Visibility = Visibility.Collapsed;
                this.allMembersWithEmailRadioButton.IsChecked = true;
            }
            else { 
            // With no target at all, only the mailing-address options remain, and "with mailing
            // address" is preselected. A worksheet dialog keeps all four options visible and
            // preselects none here.
            if(this.ActiveWorksheet == null)
            { 
                this.allMembersWithEmailRadioButton.Visibility = Visibility.Collapsed;
                this.allMembersWithNoMailingAddressRadioButton.Visibility = Visibility.Collapsed;
                this.allMembersWithMailingAddressRadioButton.IsChecked = true;
            }
            }

            this.distributionLocalRadioButton.Content = Properties.Resources.DLWindow_DistributionLocal;
            this.distributionServerRadioButton.Content = Properties.Resources.DLWindow_DistributionServer;
            this.okButton.Content = Properties.Resources.DLWindow_okButton;
            this.cancelButton.Content = Properties.Resources.CancelButton;
            this.filterMeetingCheckBox.Content = Properties.Resources.DLWindow_filterMeetingCheckBox;
            this.filterInvoiceCheckBox.Content = Properties.Resources.DLWindow_filterInvoiceCheckBox;
            this.filterDenyDuplicateMemberMailingCheckBox.Content = Properties.Resources.DLWindow_filterDenyDuplicateMemberMailingCheckBox;
            this.warningTextBlock.Text = Properties.Resources.DLWindow_warningTextBlock;
            this.selectViewLabel.Content = Properties.Resources.SelectMeetingWindow_selectViewLabel;
            this.overruleFilterDenyDuplicateMemberMailingCheckBox.Content = Properties.Resources.DLWindow_overruleFilterDenyDuplicateMemberMailingCheckBox;
            this.overruleBlockMailingCheckBox.Content = Properties.Resources.DLWindow_overruleBlockMailingCheckBox;
            this.characteristicsButton.Content = Properties.Resources.DLWindow_characteristicsButton;
            this.characteristicsButtonToolTipTitle_TextBlock.Text = Properties.Resources.SelectMeetingWindow_characteristicsButtonToolTipTitle_TextBlock;
            this.characteristicsButtonToolTipDescription_TextBlock.Text = Properties.Resources.DLWindow_characteristicsButtonToolTipDescription_TextBlock;

            // The Tag strings "to", "cc" and "bcc" are the only values that the switch in
            // LoadEmailAdresses recognises. The default from settings is lowercased to match them.
            var mailToDestination = new System.Windows.Controls.ComboBoxItem();
            mailToDestination.Content = Properties.Resources.DLWindow_To;
            mailToDestination.Tag = "to";
            this.mailDestinationComboBox.Items.Add(mailToDestination);
            var mailCCDestination = new ComboBoxItem();
            mailCCDestination.Content = Properties.Resources.DLWindow_CC;
            mailCCDestination.Tag = "cc";
            this.mailDestinationComboBox.Items.Add(mailCCDestination);
            var mailBCCDestination = new ComboBoxItem();
            mailBCCDestination.Content = Properties.Resources.DLWindow_BCC;
            mailBCCDestination.Tag = "bcc";
            this.mailDestinationComboBox.Items.Add(mailBCCDestination);
            this.mailDestinationComboBox.SelectedValue = Properties.Settings.Default.DistributionListToMailItem_DefaultDestination.ToLower();
            this.mailDestinationComboBox.IsEnabled = Properties.Settings.Default.DistributionListToMailItem_DestinationCanBeChanged;

            // These visibilities depend only on Mailitem. An appointment dialog therefore shows
            // the view selector and the characteristics button, but not the distribution options
            // or the invoice filter.
            this.distributionOptionGrid.Visibility = this.Mailitem != null ? Visibility.Visible : Visibility.Collapsed;
            this.filterInvoiceCheckBox.Visibility = this.Mailitem != null ? Visibility.Visible : Visibility.Collapsed;
            this.selectViewLabel.Visibility = this.Mailitem == null ? Visibility.Visible : Visibility.Collapsed;
            this.viewComboBox.Visibility = (this.Mailitem == null) ? Visibility.Visible : Visibility.Collapsed;

            this.childImage.Visibility = Visibility.Collapsed;
            this.overruleFilterDenyDuplicateMemberMailingCheckBox.Visibility = Visibility.Collapsed;
            this.warningBorder.Visibility = Visibility.Hidden;

            // The loading overlay stays up until a fetch's onFinished collapses it.
            this.loadingGrid.Visibility = Visibility.Visible;
            this.characteristicsButton.Visibility = this.Mailitem == null ? Visibility.Visible : Visibility.Collapsed;

            // OK stays disabled until EnableOkButton finds a valid selection.
            this.okButton.IsEnabled = false;
        }

        private void FetchAllPersonalLists(bool isTempory, Guid administrationIdToFilter, string communicationChannelName)
        {
            // Runs on the UI thread through Dispatcher.Invoke. A null list leaves the previous
            // lists in place, but the overlay is still hidden and OK is re-evaluated.
            Action<DistributionList[]> onFinished = list =>
            {
                if (list != null)
                {
                    if (isTempory)
                    {
                        this.allLoadedList = list.OrderByDescending(d => d.StartDate).ToList();
                    }
                    else
                    {
                        this.allLoadedList = list.OrderBy(l => l.Name).ToList();
                    }

                    this.filteredList = FilterLoadedListsOnCheckBoxCase();

                    // When search text is already present, it is applied and materialised into
                    // filteredList itself, not just into the displayed view.
                    if (string.IsNullOrEmpty(distributionListTextBox.Text) == false)
                    {
                        this.filteredList = FilterListOnTextEnteredInTextBox(filteredList).ToList();
                    }
                    distributionListListBox.ItemsSource = this.filteredList;
                }

                loadingGrid.Visibility = Visibility.Collapsed;
                EnableOkButton();
            };

            // The credentials window is created here on the UI thread and handed to GetCredentials
            // inside the worker.
            CredentialsWindow credentialsWindow = new CredentialsWindow();
            progressLabel.Content = Properties.Resources.DLWindow_progressLabel_loadinglists;
            loadingGrid.Visibility = Visibility.Visible;

            ThreadStart loadthreadJob = new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                string cookie;
                bool failed;
                string credentials;

                // GetCredentials yields either a cookie (claims authentication) or a credentials
                // string (Windows authentication). When failed is true, the worker ends without
                // calling onFinished.
                CredentialsWindow.GetCredentials(this.SiteCollectionUrl, this.SiteCollectionUrl, credentialsWindow, out failed, out cookie, out credentials);
                if (failed == false)
                {
                    if (string.IsNullOrEmpty(cookie) == false)
                    {
                        // Claims authentication, use cookies
                        WebClient webClient = new WebClient(this.SiteCollectionUrl, false);
                        try
                        {
                            // The proxy is fetched before Open, presumably so the client exists
                            // before the channel is opened; the local variable itself is not used
                            // later.
                            var proxy = webClient.DistributionService;
                            webClient.DistributionServiceClient.Open();
                            // The cookie set on OperationContext.Current applies only to calls
                            // made on this channel inside the using scope, so both service calls
                            // happen inside it.
                            using (new System.ServiceModel.OperationContextScope(webClient.DistributionServiceClient.InnerChannel))
                            {
                                System.ServiceModel.OperationContext.Current.SetOutgoingCookies(cookie);

                                DistributionList[] list;
                                if (isTempory)
                                {
                                    list = webClient.DistributionService.GetDistributionLists(DistributionListType.Temporary, communicationChannelName, administrationIdToFilter);
                                }
                                else
                                {
                                    list = webClient.DistributionService.GetDistributionLists(DistributionListType.Persistent, communicationChannelName, administrationIdToFilter);
                                }
                                // Dispatcher.Invoke is synchronous, so onFinished has updated the
                                // lists before the worker moves on to closing the client.
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, list);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Utils.LogMessage(SiteCollectionUrl, string.Empty, "SelectDistributionListWindow", "FetchAllPersonalLists: Er is een fout opgetreden bij het ophalen van de verzendlijsten", ex);
                            this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectDistributionList_LoadError, ex);
                        }
                        finally
                        {
                            // Close can throw, for example on a faulted channel. Abort is the WCF
                            // fallback that tears the channel down without a graceful close.
                            try
                            {
                                webClient.DistributionServiceClient.Close();
                            }
                            catch (Exception)
                            {
                                webClient.DistributionServiceClient.Abort();
                            }
                        }
                    }
                    else
                    {
                        // Windows authentication, use credentials
                        try
                        {
                            // In the credentials branch the user name is passed to
                            // GetDistributionListsByUsername instead of a cookie, and the client
                            // is disposed by the using block.
                            using (WebClient webClient = new WebClient(this.SiteCollectionUrl, false))
                            {
                                DistributionList[] list;
                                if (isTempory)
                                {
                                    list = webClient.DistributionService.GetDistributionListsByUsername(DistributionListType.Temporary, communicationChannelName, administrationIdToFilter, credentials);
                                }
                                else
                                {
                                    list = webClient.DistributionService.GetDistributionListsByUsername(DistributionListType.Persistent, communicationChannelName, administrationIdToFilter, credentials);
                                }
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, list);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Utils.LogMessage(SiteCollectionUrl, string.Empty, "SelectDistributionListWindow", "FetchAllPersonalLists: Er is een fout opgetreden bij het ophalen van de verzendlijsten", ex);
                            this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectDistributionList_LoadError, ex);
                        }
                    }
                }
            });

            // Any running fetch is aborted before a new one is created, so the last-chosen
            // availability is the one whose results reach the list box.
            if (loadthread != null && loadthread.IsAlive)
            {
                loadthread.Abort();
            }
            loadthread = new Thread(loadthreadJob);

            // The URL is resolved on the UI thread before the worker starts, and the lambda reads
            // SiteCollectionUrl when it runs. If no URL can be found, the thread is never started
            // and the dialog closes with DialogResult false.
            bool urlDetermined = DetermineSiteCollectionUrl();
            if (urlDetermined)
            {
                loadthread.Start();
            }
            else
            {
                System.Windows.Window.GetWindow(this).DialogResult = false;
                System.Windows.Window.GetWindow(this).Close();
            }
        }

        private void FetchAllCommomLists(Guid administrationIdToFilter, string communicationChannelName)
        {
            // Delegate that will be executed when the distributionlists are loaded.
            Action<DistributionList[]> onFinished = list =>
            {
                if (list != null)
                {
                    this.allLoadedList = list.OrderBy(l => l.Name).ToList();
                    this.filteredList = FilterLoadedListsOnCheckBoxCase();

                    if (string.IsNullOrEmpty(distributionListTextBox.Text) == false)
                    {
                        this.filteredList = FilterListOnTextEnteredInTextBox(filteredList).ToList();
                    }

                    distributionListListBox.ItemsSource = this.filteredList;
                }

                loadingGrid.Visibility = Visibility.Collapsed;
                EnableOkButton();
            };

            progressLabel.Content = Properties.Resources.DLWindow_progressLabel_loadinglists;
            loadingGrid.Visibility = Visibility.Visible;

            ThreadStart loadthreadJob = new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                // Common lists are fetched without the credentials step used for personal lists,
                // using DistributionListType.Common.
                WebClient webClient = new WebClient(this.SiteCollectionUrl, false);
                try
                {
                    DistributionList[] list = webClient.DistributionService.GetDistributionLists(DistributionListType.Common, communicationChannelName, administrationIdToFilter);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, list);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Utils.LogMessage(SiteCollectionUrl, string.Empty, "SelectDistributionListWindow", "FetchAllCommomLists: Er is een fout opgetreden bij het ophalen van de verzendlijsten", ex);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectDistributionList_LoadError, ex);
                }
                finally
                {
                    // The client is disposed in finally whether the fetch succeeded, failed or was
                    // aborted.
                    if (webClient.DistributionServiceClient != null)
                    {
                        webClient.Dispose();
                    }
                }
            });

            if (loadthread != null && loadthread.IsAlive)
            {
                loadthread.Abort();
            }
            loadthread = new Thread(loadthreadJob);

            bool urlDetermined = DetermineSiteCollectionUrl();
            if (urlDetermined)
            {
                loadthread.Start();
            }
            else
            {
                System.Windows.Window.GetWindow(this).DialogResult = false;
                System.Windows.Window.GetWindow(this).Close();
            }
        }

        private List<DistributionList> FilterLoadedListsOnCheckBoxCase()
        {
            // The meeting filter always applies: either only lists with a meeting, or only lists
            // without one. The deny-duplicate and invoice filters follow. For example, with only
            // the invoice flag set, the result is the unselected lists that have no meeting and
            // have UsedForInvoice true.
            List<DistributionList> filteredListWithMeetingInfo = FilterListOnMeeting(allLoadedList, showMeetings).ToList();
            filteredListWithMeetingInfo = showDenyDuplicateMemberMailings ? FilterListOnDenyDuplicateMemberMailing(filteredListWithMeetingInfo).ToList() : filteredListWithMeetingInfo;
            filteredListWithMeetingInfo = showInvoices ? FilterListOnInvoice(filteredListWithMeetingInfo).ToList() : filteredListWithMeetingInfo;
            return filteredListWithMeetingInfo;
        }

        private IEnumerable<DistributionList> FilterListOnTextEnteredInTextBox(IEnumerable<DistributionList> inputList)
        {
            // A case-insensitive substring match on Name. Empty text matches every name. Lists
            // already selected are always left out.
            return inputList.Where(dl => dl.Name.ToLower().Contains(distributionListTextBox.Text.ToLower()) && !SelectedDistributionLists.Contains(dl));
        }

        private IEnumerable<DistributionList> FilterListOnMeeting(IEnumerable<DistributionList> inputList, bool showMeetings)
        {
            IEnumerable<DistributionList> filteredList;
            if (showMeetings)
            {
                // Guid.Empty as MeetingId means "no meeting". Selected lists are excluded by Id
                // here, whereas the add and remove methods compare whole objects.
                filteredList = inputList.Where(dl => !dl.MeetingId.Equals(Guid.Empty) && !SelectedDistributionLists.Select(d => d.Id).Contains(dl.Id));
            }
            else
            {
                filteredList = inputList.Where(dl => dl.MeetingId.Equals(Guid.Empty) && !SelectedDistributionLists.Select(d => d.Id).Contains(dl.Id));
            }
            return filteredList;
        }

        private IEnumerable<DistributionList> FilterListOnDenyDuplicateMemberMailing(IEnumerable<DistributionList> inputList)
        {
            return inputList.Where(dl => dl.DenyDuplicateMemberMailing);
        }

        private IEnumerable<DistributionList> FilterListOnInvoice(IEnumerable<DistributionList> inputList)
        {
            return inputList.Where(dl => dl.UsedForInvoice);
        }

        private void LoadEmailAdresses(IEnumerable<DistributionList> distributionLists, bool mailAllMembersWithNoMailingAddress, string mailItemDestination)
        {
            // An empty sequence is rejected with the same ArgumentNullException as a null one.
            if (distributionLists == null || distributionLists.Count() == 0)
            {
                throw new ArgumentNullException("distributionLists");
            }

            if (string.IsNullOrEmpty(mailItemDestination))
            {
                throw new ArgumentNullException("mailItemDestination");
            }

            // The window closes with DialogResult true only after every list has been processed
            // and the item has been updated.
            Action onFinished = () =>
            {
                DialogResult = true;
                System.Windows.Window.GetWindow(this).Close();
            };

            Action<string> onProgress = progress =>
            {
                loadingLabel.Content = progress;
            };

            Action<Exception, string> onError = (exception, distributionListName) =>
            {
                ExceptionWindow.ShowException(Properties.Resources.ErrorLoadingEmailAddresses + " (" + distributionListName + ")", exception);
            };

            progressLabel.Content = Properties.Resources.DLWindow_progressLabel_EmailAdresses;

            Thread loadThread = new Thread(new ThreadStart(() =>
            {
                // The buffer starts with ";" and every address is appended followed by ";", so
                // each stored address is wrapped in semicolons. That lets the duplicate check
                // match whole addresses: ";ba@x;" does not contain ";a@x;", so a@x is still added.
                string emailList = ";";
                int addedMembers = 0;
                WebClient webClient = new WebClient(this.SiteCollectionUrl, false);

                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                try
                {
                    try
                    {

                        foreach (DistributionList distributionList in distributionLists)
                        {
                            try
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, Properties.Resources.dlPF_progressLabel_updatelist + ": " + distributionList.Name);
                                // Each list is updated and persisted on the server before its
                                // addresses are read, so the addresses come from the refreshed
                                // list.
                                webClient.DistributionService.UpdateAndPersistDistributionList(distributionList.Id);

                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, Properties.Resources.dlPF_progressLabel_addmembers);
                                string emailAddresses = webClient.DistributionService.GetEmailAddressesFromDistributionlist(distributionList.Id, mailAllMembersWithNoMailingAddress);
                                if (string.IsNullOrEmpty(emailAddresses) == false)
                                {
                                    emailAddresses.Split(';').ToList().ForEach(email =>
                                    {
                                        email = email.Trim();
                                        if (email.Length > 0 && emailList.Contains(";" + email + ";") == false)
                                        {
                                            emailList += email + ";";
                                        }
                                        // Counts every split entry, including blanks and
                                        // duplicates that were not added to the buffer.
                                        addedMembers++;
                                    });
                                }
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception ex)
                            {
                                // A failure on one list is logged and shown, and the loop
                                // continues with the next list. Addresses from successful lists
                                // are still written to the item.
                                Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SelectDistributionListWindow", "LoadEmailAdresses:" + Properties.Resources.ErrorLoadingEmailAddresses, ex);
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex, new object[] { distributionList.Name });
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, GlobalResources.ShowError, loadingGrid, Properties.Resources.ErrorLoadingDistributionListMembers, ex);
                        Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SelectDistributionListWindow-LoadEmailAdresses", "LoadEmailAdresses:" + Properties.Resources.ErrorLoadingDistributionListMembers, ex);
                    }
                    finally
                    {
                        // The client is disposed before the item is updated, since the remaining
                        // steps only use the collected string.
                        webClient.Dispose();
                    }

                    if (Mailitem != null)
                    {
                        // The chosen field is overwritten, not appended to. The stored string
                        // keeps its leading ";".
                        switch (mailItemDestination)
                        {
                            case "to":
                                Mailitem.To = emailList;
                                break;
                            case "cc":
                                Mailitem.CC = emailList;
                                break;
                            case "bcc":
                                Mailitem.BCC = emailList;
                                break;
                        }
                    }
                    else if (AppointmentItem != null)
                    {
                        // The appointment route splits the buffer again, skips blank entries such
                        // as the leading one, adds each address as an optional attendee, resolves
                        // all recipients, and turns a plain appointment into a meeting so
                        // invitations can be sent.
                        emailList.Split(';').ToList().ForEach(email =>
                        {
                            email = email.Trim();
                            if (!string.IsNullOrEmpty(email))
                            {
                                AppointmentItem.Recipients.Add(email).Type = (int)OlMeetingRecipientType.olOptional;
                            }
                        });
                        AppointmentItem.Recipients.ResolveAll();
                        if (AppointmentItem.MeetingStatus == OlMeetingStatus.olNonMeeting)
                        {
                            AppointmentItem.MeetingStatus = OlMeetingStatus.olMeeting;
                        }
                    }

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished);
                }
                catch (Exception ex)
                {
                    // Catches failures while writing to the Outlook item and shows them on the
                    // loading overlay. The window then stays open.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectDistributionList_AddError, ex);
                }
            }));

            loadThread.Start();
        }

        private void LoadData(bool? withMailingAddress, bool? withEmail)
        {
            // Small delegates that the worker passes to Dispatcher.Invoke, so labels, DialogResult
            // and DataSourceLocation are only changed on the UI thread.
            Action<string> setText = t => { loadingTextBlock.Text = t; };
            Action<bool> onReturn = b => { DialogResult = b; };
            Action<string> setLocation = s => { DataSourceLocation = s; };

            // Both overrule values are read from their check boxes here on the UI thread and
            // captured, because WPF controls cannot be read from the worker thread.
            this.OverruleFilterDenyDuplicateMemberMailing = overruleFilterDenyDuplicateMemberMailingCheckBox.IsChecked.HasValue ? overruleFilterDenyDuplicateMemberMailingCheckBox.IsChecked.Value : false;

            bool overruleBlockMailing = this.OverruleBlockMailing;
            loadingGrid.Visibility = Visibility.Visible;

            WebClient webClient = new WebClient(this.SiteCollectionUrl, false);
            progressLabel.Content = Properties.Resources.DLWindow_progressLabel_LoadData;
            ThreadStart threadStart = new ThreadStart(() =>
            {
                // The body forms a retry loop. The condition at the end repeats the download only
                // for non-worksheet targets, and only when the user asks to retry.
                do
                {
                    string downloadingtext = Properties.Resources.SelectDistributionListWindow_Downloading;
                    this.Dispatcher.Invoke(setText, downloadingtext);

                    try
                    {
                        Administration administration = null;
                        // Only the value "multiple", in any letter case, sends an Administration
                        // carrying AdministrationIdToFilter. Any other value sends null.
                        if (this.MultiAdministration.ToLower() == "multiple")
                        {
                            administration = new Administration();
                            administration.Id = this.AdministrationIdToFilter;
                        }

                        DataTable dataTable = null;
                        // With at least one characteristic chosen, the variant that adds their
                        // columns for the chosen date is called; otherwise the plain view query is
                        // used. Both receive the same selection, view, overrule and tri-state
                        // filters.
                        if (selectedCharacteristics != null && selectedCharacteristics.Count() > 0)
                        {
                            var columnNames = selectedCharacteristics.Select(detail => detail.Name).ToArray();

                            DateTime dateTime = selectedDateForFilteringCharacteristics == null ? DateTime.MinValue : selectedDateForFilteringCharacteristics.Value;
                            dataTable = webClient.DistributionService.GetViewsWithCharacteristics(SelectedDistributionLists.ToArray(), SelectedView, administration, OverruleFilterDenyDuplicateMemberMailing, overruleBlockMailing, columnNames, dateTime, withMailingAddress, withEmail);
                        }
                        else
                        {
                            dataTable = webClient.DistributionService.GetViews(SelectedDistributionLists.ToArray(), SelectedView, administration, OverruleFilterDenyDuplicateMemberMailing, overruleBlockMailing, withMailingAddress, withEmail);
                        }

                        // For a single deny-duplicate list that is not overruled, the service
                        // reports how many members received earlier mailings. A count of 1 or less
                        // shows nothing; for example, 3 shows the message with the list name and
                        // 3.
                        if (SelectedDistributionLists.Count == 1 && SelectedDistributionLists.First().DenyDuplicateMemberMailing && !OverruleFilterDenyDuplicateMemberMailing)
                        {
                            var denyDuplicateMemberMailingList = SelectedDistributionLists.First();
                            int numberOfMembersInPreviousMailings = webClient.DistributionService.GetNumberOfMembersInPreviousMailings(denyDuplicateMemberMailingList.Id);

                            if (numberOfMembersInPreviousMailings > 1)
                            {
                                this.Dispatcher.Invoke(GlobalResources.ShowMessage, string.Format(Properties.Resources.SelectDistributionListWindow_NumberOfMembersInPreviousMailingsMessage, denyDuplicateMemberMailingList.Name, numberOfMembersInPreviousMailings.ToString()));
                            }
                        }

                        // only workd with name of 1st selected listin filename (one cannot predict the number of lists selected beforehand)
                        string name = "";

                        // The output name uses the first list only: two or more lists give
                        // "Meerdere (FirstName...)", and one list gives its plain name. OK is only
                        // enabled with at least one list, so index 0 exists here.
                        if (SelectedDistributionLists.Count > 1)
                        {
                            name = "Meerdere (" + SelectedDistributionLists[0].Name + "...)";
                        }
                        else
                        {
                            name = SelectedDistributionLists[0].Name;
                        }

                        // Worksheet targets receive the table directly. Otherwise
                        // Utils.AddDataWord returns a file path, which is stored in
                        // DataSourceLocation on the UI thread for the caller and for the retry
                        // check.
                        if (ActiveWorksheet != null)
                        {
                            Utils.AddDataExcel(this.Dispatcher, setText, dataTable, ActiveWorksheet, name, downloadingtext);
                        }
                        else 
                        {
                            string dataSourceLocation = Utils.AddDataWord(Dispatcher, setText, dataTable, name, downloadingtext);
                            Dispatcher.Invoke(setLocation, dataSourceLocation);
                        }

                        Thread.Sleep(1000);
                        // Setting DialogResult on a modal WPF window closes it, so success ends
                        // the dialog from here.
                        this.Dispatcher.Invoke(onReturn, true);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectDistributionListWindow_LoadListError, ex);
                        Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SelectDistributionListWindow", "LoadData:" + Properties.Resources.SelectDistributionListWindow_LoadListError, ex);
                    }
                    finally
                    {
                        // The overlay is hidden after every attempt, whether it succeeded, failed
                        // or was aborted.
                        this.Dispatcher.Invoke(GlobalResources.HideUIElement, loadingGrid);
                        if (webClient.DistributionServiceClient != null)
                        {
                            webClient.Dispose();
                        }
                    }
                }
                while (ActiveWorksheet == null ? (!System.IO.File.Exists(this.DataSourceLocation) && MessageBox.Show(Properties.Resources.SelectDistributionListWindow_UnknownError, String.Empty, MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.Yes) == MessageBoxResult.Yes) : false);
            });

            this.loadDataThread = new Thread(threadStart);
            this.loadDataThread.Start();
        }

        private void LoadViews()
        {
            // The first view is selected so SelectedView is never empty once views exist. The
            // saved default view is applied afterwards and may change that choice.
            Action<List<ViewDetail>> onFinished = views =>
            {
                if (views != null)
                {
                    viewComboBox.ItemsSource = views;
                    if (views.Count > 0)
                    {
                        viewComboBox.SelectedIndex = 0;
                        SelectedView = (viewComboBox.SelectedItem as ViewDetail).View;
                        viewComboBox.IsEnabled = true;

                        //load defaultselectedview
                        Utils.LoadDefaultSelectedView(this.manageCommonSettings, viewComboBox, "Party");
                    }
                }
            };

            progressLabel.Content = Properties.Resources.SelectMeetingWindow_progressLabel_views;

            ThreadStart loadViewsJob = new ThreadStart(() =>
            {
                try
                {
                    using (WebClient webClient = new WebClient(this.SiteCollectionUrl, true))
                    {
                        this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);
                        // The service is asked for the view functions of the Party business-object
                        // type; each returned name is wrapped in a ViewDetail.
                        string[] views = webClient.ExportService.GetSqlFunctionsForViews("Welrero.CommunicationCentre.Application.BusinessObjects.Party");
                        var loadedViews = new List<ViewDetail>();
                        views.ToList().ForEach(view => { loadedViews.Add(new ViewDetail(view)); });
                        this.Dispatcher.Invoke(onFinished, loadedViews);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SelectDistributionListWindow", "LoadViews:" + Properties.Resources.SelectMeetingWindow_ServerComError, ex);
                }
            });

            this.loadViewsThread = new Thread(loadViewsJob);
            this.loadViewsThread.Start();
        }

        private void LoadViewDetails(string view)
        {
            Action<List<string>> onFinished = viewColumns =>
            {

                // Hides the overlay only when a list fetch thread exists and has already finished,
                // so a fetch still running keeps its loading indicator visible.
                if (loadthread != null && loadthread.IsAlive == false)
                {
                    loadingGrid.Visibility = Visibility.Collapsed;
                }

                // The lookup is an exact, case-sensitive match on the column name.
                this.selectedViewHasObjectIdColumn = viewColumns.Contains("ObjectId");

                EnableCharacteristicButton();
            };

            progressLabel.Content = Properties.Resources.SelectMeetingWindow_progressLabel_views;
            loadingGrid.Visibility = Visibility.Visible;

            ThreadStart loadViewsJob = new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                try
                {
                    using (WebClient webClient = new WebClient(this.SiteCollectionUrl, true))
                    {
                        // The columns are requested for SelectedView as read when the worker runs,
                        // not for the view argument.
                        List<string> viewColumns = webClient.ExportService.GetSqlViewColumns(this.SelectedView).ToList();
                        this.Dispatcher.Invoke(onFinished, viewColumns);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, string.Format(Properties.Resources.SelectDistributionListWindow_LoadViewsDetailsError, this.SelectedView, ex.Message), ex);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectDistributionListWindow", "LoadViewDetails: " + string.Format(Properties.Resources.SelectDistributionListWindow_LoadViewsDetailsError, this.SelectedView, ex.Message), ex);
                }
            });

            this.detailsThread = new Thread(loadViewsJob);
            this.detailsThread.Start();
        }

        private void RemoveSelectedDistributionlist(DistributionList selectedDistributionList)
        {
            // Nothing happens unless the list is currently selected. EnableOkButton still runs at
            // the end in either case.
            if (SelectedDistributionLists.Contains(selectedDistributionList))
            {
                selectedDistributionListListBox.ItemsSource = null;
                SelectedDistributionLists.Remove(selectedDistributionList);
                selectedDistributionListListBox.ItemsSource = SelectedDistributionLists;

                // The list goes back to the available list only if it belongs to the currently
                // loaded set and is not already there, both checked by Id. A list selected under a
                // different availability option simply disappears from the selection.
                if (this.allLoadedList.Select(dl => dl.Id).Contains(selectedDistributionList.Id))
                {
                    if (!this.filteredList.Select(dl => dl.Id).Contains(selectedDistributionList.Id))
                    {
                        distributionListListBox.ItemsSource = null;
                        this.filteredList.Add(selectedDistributionList);

                        // Re-sorted with the same rule as the fetch: newest StartDate first for
                        // temporary lists, otherwise by name.
                        if (personalTemporaryRadioButton.IsChecked.HasValue && personalTemporaryRadioButton.IsChecked.Value)
                        {
                            this.filteredList = this.filteredList.OrderByDescending(d => d.StartDate).ToList();
                        }
                        else
                        {
                            this.filteredList = this.filteredList.OrderBy(d => d.Name).ToList();
                        }

                        distributionListListBox.ItemsSource = FilterListOnTextEnteredInTextBox(filteredList);
                    }
                }

                // Same warning rule as when adding: more than one list under the deny-duplicate
                // filter.
                if (showDenyDuplicateMemberMailings && SelectedDistributionLists.Count > 1)
                {
                    warningBorder.Visibility = Visibility.Visible;
                    EnableOkButton();
                }
                else
                {
                    warningBorder.Visibility = Visibility.Hidden;
                    EnableOkButton();
                }
            }
            EnableOkButton();
        }

        private void UpdateDistributionLists(IEnumerable<DistributionList> distributionLists, bool mailAllMembersWithNoMailingAddress, string mailItemDestination)
        {
            if (distributionLists == null || distributionLists.Count() == 0)
            {
                // An empty selection is rejected the same way as null, before any thread is
                // started.
                throw new ArgumentNullException("distributionLists");
            }

            // Kijk of er erg veel ledenn in de verzendlijsten zitten, zo ja vraag de gebruiker of hij deze wilt toevoegen aan de email lijst.
            int totalNoOfMembers = 0;

            // Delegate that will be executed when all emailadresses are loaded.
            Action onFinished = () =>
            {
                // onFinished runs on the UI thread, so the confirmation prompt and the next step,
                // LoadEmailAdresses, start from the UI thread.
                loadingGrid.Visibility = Visibility.Collapsed;

                // Vraag de gebruiker om de emailadresses toe te voegen
                this.AskUserToAddAdresses(distributionLists, mailAllMembersWithNoMailingAddress, mailItemDestination, totalNoOfMembers);
            };

            Action<string> onProgress = progress =>
            {
                loadingLabel.Content = progress;
            };

            WebClient webClient = new WebClient(this.SiteCollectionUrl, false);

            progressLabel.Content = Properties.Resources.DLWindow_progressLabel_UpdateDistributionLists;
            loadingGrid.Visibility = Visibility.Visible;

            // Start the thread with the threadjob
            Thread loadThread = new Thread(new ThreadStart(() =>
            {
                try
                {

                    foreach (DistributionList distributionList in distributionLists)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, Properties.Resources.dlPF_progressLabel_updatelist + ": " + distributionList.Name);

                        // Only the current member counts are read here. The lists themselves are
                        // refreshed later, one by one, in LoadEmailAdresses.
                        totalNoOfMembers += webClient.DistributionService.GetCurrentDistributionListMemberCount(distributionList.Id);

                    }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // Any failure stops counting, and onFinished is not called, so no addresses
                    // are loaded.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, GlobalResources.ShowError, loadingGrid, Properties.Resources.ErrorLoadingDistributionListMembers, ex);
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SelectDistributionListsWindow", "UpdateDistributionLists: " + Properties.Resources.ErrorLoadingDistributionListMembers, ex);
                }
                finally
                {
                    if (webClient.DistributionServiceClient != null)
                    {
                        webClient.Dispose();
                    }
                }
            }));
            loadThread.Start();
        }

        private void SelectedDistributionLists_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs synchronously on the UI thread for every add, remove or clear, and makes one
            // service call per selected list.
            if (this.HandleCharacteristics)
            {
                this.typeInSelectedDistributionLists = string.Empty;

                List<string> distributionListTypes = new List<string>();
                WebClient webClient = new WebClient(this.SiteCollectionUrl, false);
                // The using block disposes the distribution service client after all type lookups.
                using (webClient.DistributionServiceClient)
                {
                    foreach (DistributionList distributionList in this.SelectedDistributionLists)
                    {
                        distributionListTypes = distributionListTypes.Concat(webClient.DistributionService.GetTypesInDistributionList(distributionList).ToList()).ToList();
                    }
                }

                // Types from all selected lists are merged and de-duplicated. Exactly one distinct
                // type gives its fully qualified name; none or several give an empty string. For
                // example, lists with types {X} and {X, Y} give X and Y, so the result is empty.
                distributionListTypes = distributionListTypes.Distinct().ToList();
                this.typeInSelectedDistributionLists = distributionListTypes.Count == 1 ? "Welrero.CommunicationCentre.Application.BusinessObjects." + distributionListTypes.First() : string.Empty;

                EnableCharacteristicButton();
            }
        }

        private void DistributionLocalRadioButton_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            bool enableMailDestinationComboBox = false;
            // The combo box can be enabled only when settings allow changing the destination and
            // the local-distribution option is checked. Otherwise it is disabled.
            if (Properties.Settings.Default.DistributionListToMailItem_DestinationCanBeChanged == true)
            {
                enableMailDestinationComboBox = (sender as RadioButton).IsChecked.HasValue && (sender as RadioButton).IsChecked.Value;
            }

            // Guards the case where this handler runs before the combo box has been created.
            if (this.mailDestinationComboBox != null)
            {
                this.mailDestinationComboBox.IsEnabled = enableMailDestinationComboBox;
            }
        }

        #endregion
    }
}
