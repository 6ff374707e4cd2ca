/*
 * A modal dialog that searches parties by name, number and place and returns one of their dossiers
 * through DossierToAdd with DialogResult true. On load, InitGui sets the localized texts and hides
 * progress, results and errors. A search click trims trailing spaces from the text fields, turns
 * the number field into an int and calls LoadPartiesBasedOnSearchWithinList. That method resets
 * the UI and starts a worker thread, which queries each party's dossiers and sends every dossier
 * with a document library URL, and any error, back to the UI thread through Dispatcher.Invoke. A
 * final callback then either picks the single result by itself or shows the list so the user can
 * choose.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welrero.CommunicationCentre.WebClients;

namespace BelreLor
{
    public partial class SearchWindow : WccWindow
    {
        #region properties
        /// <summary>
        /// Passed unchanged to both service calls as the administration filter; it stays Guid.Empty
        /// unless the caller sets it.
        /// </summary>
        public Guid AdministrationIdToFilter { get; set; } = Guid.Empty;
        /// <summary>
        /// Output of the dialog: the raw dictionary of the chosen dossier, set either when a single
        /// result closes the dialog or when the user selects an entry in the results list.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> DossierToAdd { get; set; }
        /// <summary>
        /// Base URL for each WebClient created by the search, also written into the log entry when
        /// loading fails.
        /// </summary>
        public System.String SiteCollectionUrl { get; set; }

        #endregion
        public SearchWindow()
        {
            InitializeComponent();
        }

        private void InitGui()
        {
            // The resource culture is set before any resource string is read, so every label below
            // uses the configured culture.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            Title = Properties.Resources.SearchWindow_Title;
            searchNameLabel.Content = Properties.Resources.SearchWindow_searchNameLabel;
            searchResultLabel.Content = Properties.Resources.SearchWindow_searchResultLabel;
            searchButton.Content = Properties.Resources.SearchButton;
            titleLabel.Content = Properties.Resources.SearchWindow_Title;
            nameLabel.Content = Properties.Resources.SearchParty_nameLabel;
            numberLabel.Content = Properties.Resources.SearchParty_numberLabel;
            placeLabel.Content = Properties.Resources.SearchParty_placeLabel;
            progressBar.Visibility = Visibility.Collapsed;
            progressLabel.Visibility = Visibility.Collapsed;
            // Hidden rather than Collapsed keeps the results area's layout space; the list stays
            // disabled until a search returns more than one dossier.
            resultsGrid.Visibility = Visibility.Hidden;
            HideError();
            searchResultComboBox.IsEnabled = false;
        }
        #region loadDossiers
        /// <summary>
        /// Loads the party based on the given search criteria
        /// </summary>
        public void LoadPartiesBasedOnSearchWithinList(string name, int number, string place)
        {
            // The worker thread calls these three delegates through Dispatcher.Invoke, so they run
            // on the UI thread, which is the only thread allowed to touch the controls.
            Action<DossierDetail> addResultItem = delegate (DossierDetail dossierDetail)
            {
                searchResultComboBox.Items.Add(dossierDetail);
            };
            Action<string> onError = delegate (string error)
            {
                ShowError(error);
            };
            // Runs once per search after the worker ends, whether the search succeeded or threw,
            // and decides the outcome from how many items reached the list.
            Action<int> onFinished = delegate (int partyCount)
            {
                progressBar.Visibility = Visibility.Collapsed;
                progressLabel.Visibility = Visibility.Collapsed;
                searchButton.IsEnabled = true;
                // The warning depends only on the party count the service returned, e.g.
                // MaxResults 50 and 51 parties shows the dialog; any dossiers found are still
                // handled below.
                if (partyCount > Properties.Settings.Default.MaxResults)
                {
                    ExceptionWindow exceptionWindow = new ExceptionWindow(String.Format(Properties.Resources.SearchWindow_ResultSetToBig, Properties.Settings.Default.MaxResults));
                    exceptionWindow.ShowDialog();
                }
                if (searchResultComboBox.Items.Count == 0)
                {
                    // Keeps a more specific message already shown by the worker, such as "no
                    // parties found" or the loading error, from being replaced.
                    if (errorLabel.Visibility != Visibility.Visible)
                    {
                        ShowError(Properties.Resources.SearchErrorNoDossiersFound);
                    }
                }
                else if (searchResultComboBox.Items.Count == 1)
                {
                    // Exactly one dossier: it is taken as the choice and the dialog closes with
                    // true, so the user never sees the list.
                    System.Collections.Generic.Dictionary<string,object> dossier = (searchResultComboBox.Items[0] as DossierDetail).Dossier;
                    DossierToAdd = dossier;
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // Two or more dossiers: the list is shown and enabled, and
                    // SearchResultComboBox_SelectionChanged sets DossierToAdd once the user picks
                    // one.
                    resultsGrid.Visibility = Visibility.Visible;
                    searchResultComboBox.IsEnabled = true;
                }
            };


            // Resets the UI before the worker starts; the items must be cleared because onFinished
            // judges the result by the list's item count.
            HideError();
            ShowProgress(Properties.Resources.Searching);
            resultsGrid.Visibility = Visibility.Hidden;
            // Stays disabled until onFinished runs, so a second search cannot start while one is
            // still running.
            searchButton.IsEnabled = false;
            searchResultComboBox.Items.Clear();
            //Create a background thread to receive the Dossiers
            System.Threading.Thread loadSearchResultThread = new System.Threading.Thread(delegate ()
            {
                // Stays 0 if the search throws before the count is known, so onFinished then skips
                // the too-many-results warning.
                int partyCount = 0;
                try
                {

                    // The using block disposes the client when the worker leaves it, also when an
                    // exception is thrown.
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {

                        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,object>> parties = System.Linq.Enumerable.ToList(webClient.CoreService.SearchPartiesForDossiers(name, number, place, AdministrationIdToFilter, Properties.Settings.Default.MaxResults));
                        partyCount = parties.Count;
                        if (partyCount == 0)
                        {
                            // This error stays visible when onFinished later finds the list empty,
                            // because onFinished only shows its own message when no error is
                            // shown.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.SearchErrorNoPartiesFound);
                        }
                        else
                        {
                            foreach (System.Collections.Generic.Dictionary<string, object> queryResultParty in parties)
                            {
                                // One more service call per party, so a search that finds N
                                // parties makes N+1 calls on the same client.
                                System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> associatedDossiers = System.Linq.Enumerable.ToList(webClient.CoreService.GetDossiersFromParty(queryResultParty, AdministrationIdToFilter));
                                foreach (System.Collections.Generic.Dictionary<string, object> dossier in associatedDossiers)
                                {
                                    // Dossiers with an empty DocumentLibraryUrl are skipped; a
                                    // missing key or null value throws, which the catch below
                                    // reports as a loading error.
                                    if (!string.IsNullOrEmpty(dossier["DocumentLibraryUrl"].ToString()))
                                    {
                                        DossierDetail dossierDetail = new DossierDetail();
                                        // If any conversion here throws, for example a null party
                                        // id, the catch stops the whole loop, while items already
                                        // added stay in the list.
                                        dossierDetail.Id = new System.Guid(dossier["AssociatedParty"] as string);
                                        dossierDetail.Number = System.Convert.ToInt32(dossier["Number"] as string);
                                        dossierDetail.Name = dossier["DisplayName"] as string;


                                        // Plaats is optional; without it City stays null.
                                        if (dossier.ContainsKey("Plaats"))
                                        {
                                            dossierDetail.City = dossier["Plaats"] as string;
                                        }
                                        dossierDetail.Dossier = dossier;

                                        // Each dossier is added as soon as it is built, so the
                                        // list fills up while it is still hidden.
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, addResultItem, dossierDetail);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Every failure shows the same generic message; the exception details go only
                    // to the log.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.ErrorLoadingParties);
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SearchWindow", "LoadPartiesBasedOnSearchWithinList:" + Properties.Resources.ErrorLoadingParties, ex);
                }
                // Placed after the try/catch so it runs in every case, re-enabling the search
                // button and hiding the progress display.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, partyCount);
            });
            // Returns at once; results arrive later through the dispatched delegates.
            loadSearchResultThread.Start();
        }

        private void ShowError(string error)
        {
            errorLabel.Visibility = Visibility.Visible;
            errorLabel.Content = error;
        }

        private void HideError()
        {
            // onFinished checks this Visibility to tell whether an error was already shown.
            errorLabel.Visibility = Visibility.Hidden;
            errorLabel.Content = string.Empty;
        }

        private void ShowProgress(string progress)
        {
            progressLabel.Content = progress;
            progressBar.Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Visible;
        }

        private void HideProgress(string progress)
        {
            progressLabel.Content = string.Empty;
            progressBar.Visibility = Visibility.Collapsed;
            progressLabel.Visibility = Visibility.Collapsed;
        }


        #endregion
        #region Events
        /// <summary>
        /// Event handler for when the SearchWindow is loaded
        /// </summary>
        private void SearchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Localized texts and the starting control state are set only after the window has
            // loaded.
            InitGui();
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            string searchName = searchNameTextBox.Text;
            //At the moment its not possible to search with a space at the end 
            searchName = searchName.TrimEnd(' ');
            string numberString = numberTextBox.Text;
            // If parsing fails the out value is 0, so an empty or non-numeric field searches with
            // number 0.
            int.TryParse(numberString, out int number);
            string place = placeTextBox.Text;
            //At the moment it's not possible to search with a space at the end 
            place = place.TrimEnd(' ');
            LoadPartiesBasedOnSearchWithinList(searchName, number, place);
        }

        /// <summary>
        /// Event handler for when the selected search result changes
        /// </summary>
        private void SearchResultComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The IsEnabled check ignores selection changes while the list is disabled, such as
            // those caused by Items.Clear at the start of a search.
            if (searchResultComboBox.SelectedIndex != -1 && searchResultComboBox.IsEnabled)
            {
                System.Collections.Generic.Dictionary<string,object> dossier = (searchResultComboBox.SelectedItem as DossierDetail).Dossier;
                DossierToAdd = dossier;
                okButton.IsEnabled = true;
                // After a choice, pressing Enter no longer triggers the search button.
                searchButton.IsDefault = false;
            }
        }
        /// <summary>
        /// Checks if the string contains characters.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>True if text contains characters, false otherwise.</returns>
        private bool CheckOnlyNumbers(string text)
        {
            Regex regex;
            // Returns true when the text holds any character other than a digit, '.' or '-':
            // "12-3" gives false and "12a" gives true.
            regex = new Regex("[^0-9.-]+");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Event handler for when the number of party that will be added changes. 
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true blocks the typed text whenever it contains a character
            // outside that set.
            e.Handled = CheckOnlyNumbers(e.Text);
        }

        /// <summary>
        /// Event handler for pasting to the number of party textbox.
        /// </summary>
        private void NumberTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that are not text are cancelled, and text pastes are cancelled when they
            // contain a character outside the allowed set.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(string));

                if (CheckOnlyNumbers(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void SearchResultComboBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click accepts whatever DossierToAdd the selection has set, through the same
            // path as OK.
            OkButton_Click(sender, e);
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion

        #region classes
        /// <summary>
        /// Display wrapper for one result in the list; Dossier keeps the raw dictionary that is
        /// handed out as DossierToAdd.
        /// </summary>
        private class DossierDetail
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public string Name { get; set; }
            public string City { get; set; }
            public string DocumentLibraryUrl { get; set; }
            public System.Collections.Generic.Dictionary<string, object> Dossier { get; set; }
        }
        #endregion
    }
}
