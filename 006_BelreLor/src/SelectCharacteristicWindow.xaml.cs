/*
 * A modal dialog that loads characteristic columns for a target type, object and administration on
 * a worker thread and lets the user pick some of them in a collection selector. When any picked
 * characteristic has a value period, the dialog also asks for a date. On load, InitGui sets the
 * texts and defaults the date to now, then LoadCharacterictics starts the worker. The worker's
 * list reaches onFinished on the UI thread, which drops items already selected and applies the
 * type filter. periodCharacteristicAvailable is shared between the selection handler and
 * EnableOkButton, and closing the window aborts a worker that is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;
using CommunicationClient = Welrero.CommunicationCentre.WebClients.WebClient;
using USCCharacteristicDetail = Welrero.CommunicationCentre.WebClients.ExportServiceWS.CharacteristicDetail;


namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectCharacteristicWindow.xaml
    /// </summary>
    public partial class SelectCharacteristicWindow : WccWindow
    {
        #region properties
        public System.String SiteCollectionUrl { get; set; }
        public DateTime? SelectedDateForFiltering { get; set; }
        /// <summary>
        /// The getter reads the selector's current selection instead of the backing field; the
        /// setter stores the list and, if it isn't null, pushes it into the selector, so onFinished
        /// can later leave these out of the available items.
        /// </summary>
        public List<USCCharacteristicDetail> SelectedCharacteristicDetails
        {
            get { return selectCharacteristicsCollectionSelector.SelectedItems.Cast<USCCharacteristicDetail>().ToList(); }
            set
            {
                _selectedCharacteristicDetails = value;
                if (_selectedCharacteristicDetails != null)
                {
                    selectCharacteristicsCollectionSelector.SelectedItems = _selectedCharacteristicDetails.Cast<object>().ToList();
                }
            }
        }
        public System.String TargetType { get; set; }
        /// <summary>
        /// Compared case-insensitively with each CharacteristicType; null or empty means no type
        /// filtering.
        /// </summary>
        public System.String CharacteristicTypeToFilterOn { get; set; }
        public System.Guid AdministrationIdToFilter { get; set; }
        public System.Guid ObjectIdToDetermineCharacteristics { get; set; }
        #endregion

        #region constructor
        /// <summary>
        /// targetType is passed as the first argument of the export service call.
        /// </summary>
        public SelectCharacteristicWindow(string targetType)
        {
            InitializeComponent();
            TargetType = targetType;
        }
        #endregion

        #region events

        private void wccDatePicker_SelectedDateChanged(object sender)
        {
            // SelectedDate may be null, which disables OK while a period characteristic is
            // selected.
            SelectedDateForFiltering = (sender as wccDatePicker).SelectedDate;
            EnableOkButton();
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Event handler for when the SelectCharacteristicWindow is closing.
        /// </summary>
        private void SelectCharacteristicWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops a load that is still running so the worker does not keep running for a closed
            // window.
            AbortThreads();
        }
        private void SelectCharacteristicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
            // InitGui runs first so the date and OK state are set before loading begins.
            LoadCharacterictics();
        }
        private void SelectCharacteristicsCollectionSelector_SelectedItemsChanged(object sender)
        {
            // A characteristic counts as periodic when CharacteristicValuePeriod is neither empty
            // nor "None"; for example, selected values "Month" and null give true.
            periodCharacteristicAvailable = SelectedCharacteristicDetails.Count(cd => !String.IsNullOrEmpty(cd.CharacteristicValuePeriod) && !cd.CharacteristicValuePeriod.Equals("None")) != 0;
            periodCharacteristicsGrid.Visibility = periodCharacteristicAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            EnableOkButton();
        }

        #endregion

        #region methods
        /// <summary>
        /// Initializes the GUI
        /// </summary>
        private void InitGui()
        {
            Title = Properties.Resources.SelectCharacteristicWindow_WindowTitle;
            headerLabel.Content = Properties.Resources.SelectCharacteristicWindow_Title;
            descriptionTextBlock.Text = Properties.Resources.SelectCharacteristicWindow_Description;
            selectCharacteristicsCollectionSelector.SelectedItemsLabelText = Properties.Resources.SelectCharacteristicWindow_SelectedItemsLabelText
;
            periodCharacteristicsDatePicker.infoText = Properties.Resources.SelectCharacteristicWindow_PeriodCharacteristicsTextBlock;
            periodCharacteristicsDatePicker.SetCulture(Properties.Settings.Default.UsedCulture);

            // The date defaults to now, so OK is enabled at once even if a periodic characteristic
            // gets selected.
            SelectedDateForFiltering = DateTime.Now;
            periodCharacteristicsDatePicker.SetDate(SelectedDateForFiltering);
            EnableOkButton();
        }
        private void  AbortThreads()
        {
            if (charactericticsThread != null && charactericticsThread.IsAlive)
            {
                // Abort raises ThreadAbortException in the worker, where it is caught and ignored.
                charactericticsThread.Abort();
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so OK is enabled when no periodic characteristic is
        /// selected, or when one is and a date is set; for example, periodic with a null date gives
        /// false.
        /// </summary>
        private void EnableOkButton() { okButton.IsEnabled = periodCharacteristicAvailable && SelectedDateForFiltering.HasValue || !periodCharacteristicAvailable; }
        private void LoadCharacterictics()
        {   
            Action<string> setText = delegate (string t)
            {
                loadingTextBlock.Text = t;
            };
            Action<List<USCCharacteristicDetail>> onFinished = delegate (List<USCCharacteristicDetail> characteristicDetails)
            {

                loadingGrid.Visibility = System.Windows.Visibility.Collapsed;

                if (SelectedCharacteristicDetails != null && SelectedCharacteristicDetails.Count > 0)
                {
                    // List.Remove drops items equal to those already selected, so they aren't
                    // offered a second time.
                    SelectedCharacteristicDetails.ForEach(cd => characteristicDetails.Remove(cd));
                }
                // The type filter applies only to the selector's data source;
                // loadedCharacteristicDetails keeps the list before filtering.
                selectCharacteristicsCollectionSelector.DataSource = string.IsNullOrEmpty(CharacteristicTypeToFilterOn) ? characteristicDetails : characteristicDetails.Where(cd => cd.CharacteristicType.ToLower().Equals(CharacteristicTypeToFilterOn.ToLower())).ToList();
                loadedCharacteristicDetails = characteristicDetails;

                periodCharacteristicsGrid.Visibility = periodCharacteristicAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // The grid is shown when the count before the type filter is above zero, even if
                // the filter leaves nothing.
                if (characteristicDetails.Count > 0)
                {
                    Dispatcher.Invoke(GlobalResources.ShowUIElement, characteristicsGrid);
                }
            };
            loadingTextBlock.Text = Properties.Resources.SelectSelectionWindow_LoadingCharacterictics;
            System.Threading.ThreadStart threadStart = delegate ()
            {
                // Dispatcher.Invoke is synchronous, so the loading grid is visible before the
                // service call starts.
                Dispatcher.Invoke(setText, Properties.Resources.SelectSelectionWindow_LoadingCharacterictics);
                Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                try
                {
                    using (CommunicationClient webClient = new CommunicationClient(SiteCollectionUrl, true))
                    {
                        // Materialized into a list so onFinished can remove items from it and
                        // filter it.
                        List<USCCharacteristicDetail> characteristicDetails = webClient.ExportService.GetCharacteristicColumns(TargetType, ObjectIdToDetermineCharacteristics, AdministrationIdToFilter).ToList();
                        Dispatcher.Invoke(onFinished, characteristicDetails);
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    //Logging directly inside the thread will be nicer than sending exceptions across the thread.  
                    //This exception happens when the communication thread is aborted
                    //We can ignore this exception
                }
                catch (Exception e)
                {
                    // Shows the error in place of the loading grid through
                    // GlobalResources.ShowError, then writes it to the log.
                    Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.SelectViewWindow_LoadCharactericticsError, e);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectCharacteristicWindow", "LoadCharacterictics: " + Properties.Resources.SelectCharacteristicWindow_LoadCharactericticsError, e);
                }
            };

            // Kept in a field so AbortThreads can reach it when the window closes.
            charactericticsThread = new System.Threading.Thread(threadStart);
            charactericticsThread.Start();
        }
        #endregion

        #region fields
        private System.Threading.Thread charactericticsThread;
        private bool periodCharacteristicAvailable;
        private List<USCCharacteristicDetail> loadedCharacteristicDetails;
        private List<USCCharacteristicDetail> _selectedCharacteristicDetails;
        #endregion

    }
}
