/*
 * Lets the user pick, add or remove a stored portal address, and on OK records the pick as the
 * first and most recent portal. On Loaded a background thread reads the known portals, keeps the
 * distinct ones that parse as a Uri, sorts them and hands them with the recent portal to the UI
 * thread, which fills the combo box and appends an add-portal entry. Picking a portal checks that
 * the site answers and that a login works; adding one resolves its site collection address on a
 * second background thread. Removable items carry a context menu named "item" plus their index,
 * which the remove handler parses, so inserts and removals renumber those names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.Foundation;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectPortalWindow.xaml
    /// </summary>
    public partial class SelectPortalWindow : WccWindow
    {
        private Guid _administrationIdToFilter = Guid.Empty;
        /// <summary>
        /// Both worker threads are kept so AbortThreads can stop them when the window closes.
        /// </summary>
        private Thread verifyPortalThread;
        private Thread loadPortalsThread;
        /// <summary>
        /// One settings instance is shared by the UI handlers and the portal-loading thread.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;

        public SelectPortalWindow()
        {
            InitializeComponent();
            Properties.Resources.Culture =
              new CultureInfo(Properties.Settings.Default.UsedCulture);
            this.manageCommonSettings = new ManageCommonSettings();
        }

        #region public properties
        public Guid AdministrationIdToFilter
        {
            get { return _administrationIdToFilter; }
            set { _administrationIdToFilter = value; }
        }

        /// <summary>
        /// Set when a different reachable portal is chosen or when the recent portal is matched on
        /// load; cleared if the login dialog is cancelled; persisted by OkButton_Click.
        /// </summary>
        public string SelectedPortal { get; set; }

        /// <summary>
        /// True after a different, reachable portal was chosen; InitGui and the Cancel button reset
        /// it to false.
        /// </summary>
        public bool PortalSelectionChanged { get; set; }

        #endregion

        #region private methods

        #region eventhandlers


        private void ContextMenu_Combo_RemovePortal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cont = (sender as MenuItem).Parent as ContextMenu;

                // The menu name is "item" followed by the item's index, so removing the first four
                // characters leaves the index: "item3" gives 3. A name that doesn't parse or an
                // index past the end throws and is shown by ShowException below.
                int i = int.Parse(cont.Name.Remove(0, 4));
                var comboBoxItemToRemove = portalComboBox.Items[i] as ComboBoxItem;

                if (comboBoxItemToRemove != null)
                {
                    portalComboBox.Items.Remove(comboBoxItemToRemove);

                    // Items after the removed one move down by one, so their menu names are
                    // rewritten to the new index, e.g. "item2" becomes "item1"; the add-portal
                    // entry has no menu and is skipped.
                    foreach (ComboBoxItem combobox1Item in portalComboBox.Items)
                    {
                        if (combobox1Item.ContextMenu != null)
                        {
                            combobox1Item.ContextMenu.Name = "item" + portalComboBox.Items.IndexOf(combobox1Item).ToString();
                        }
                    }

                    var p = comboBoxItemToRemove.Content.ToString();
                    // Every stored portal whose string equals the removed item's text is deleted
                    // from the settings.
                    var ps = manageCommonSettings.GetKnownPortals();
                    foreach (var item in ps)
                    {
                        if (item.Equals(p))
                        {
                            manageCommonSettings.RemovePortalSetting(item, true);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex.Message, ex);
            }
            
          
        }

        /// <summary>
        /// Stores the choice twice: it is moved to the front of the known portals and saved as
        /// RecentPortal, which InitPortalsCombobox reads to preselect it on the next load.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            //store selection
            this.manageCommonSettings.MakePortalSettingFirst(this.SelectedPortal, true);
            this.manageCommonSettings.UpdateSettingValue("RecentPortal", this.SelectedPortal, true);

            this.DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // PortalSelectionChanged reads false after a cancel even if a portal was verified
            // earlier.
            PortalSelectionChanged = false;
            this.DialogResult = false;
            Close();
        }

        private void PortalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //reset gui
            okButton.IsEnabled = false;
            // Each selection starts with OK disabled and the add grid hidden; only a successful
            // verification below enables OK again.
            addPortalGrid.Visibility = Visibility.Collapsed;
          
            // SelectedIndex is -1 when the selection is cleared, including by the reset further
            // down, which raises this handler again and stops here.
            if (portalComboBox.SelectedIndex != -1)
            {
                string portalUri = (this.portalComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                // The add-portal entry is recognised by its display text, the same resource string
                // used when it was created.
                if (portalUri != Properties.Resources.AddPortal)
                {
                    //when changed
                    if (string.IsNullOrEmpty(SelectedPortal) || !SelectedPortal.Equals(portalUri))
                    {
                        //check if site is still reachable
                        var siteAlive = Utils.IsSiteAlive(new Uri(portalUri));
                        if (siteAlive)
                        {
                            this.SelectedPortal = portalUri;
                            PortalSelectionChanged = true;
                            
                            bool userCancelled;
                            // Runs on the UI thread and can open a modal credentials window; OK is
                            // enabled only if that window was not cancelled.
                            VerifyExistingPortal(portalUri, out userCancelled);
                            okButton.IsEnabled = !userCancelled;
                            //if login screen is presented again the user cancelled it, so the selected portal is set back to default.
                            if (userCancelled)
                            {
                                //clear the selection
                                this.SelectedPortal = null;
                                this.portalComboBox.SelectedIndex = -1;
                            }
                        }
                        else
                        {
                            // For an unreachable portal the combo box keeps showing it, but
                            // SelectedPortal keeps its previous value and OK stays disabled.
                            MessageBox.Show(string.Format(Properties.Resources.SelectPortalWindow_PortalNotFound, portalUri));
                            okButton.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    addPortalGrid.Visibility = Visibility.Visible;
                    addPortalTextBox.Focus();
                }
            }
        }


        private void AddPortalButton_Click(object sender, RoutedEventArgs e)
        {
            string portalUri = addPortalTextBox.Text;
            if (!portalUri.StartsWith("http"))
            {
                portalUri = "https://" + portalUri;
            }

            if (portalUri.EndsWith("/"))
            {
                portalUri = portalUri.TrimEnd('/');
            }

            bool isValid = true;
            try
            {
                // The Uri is built only to validate the string; a UriFormatException marks it
                // invalid and shows an error.
                Uri uri = new Uri(portalUri);
            }
            catch (UriFormatException)
            {
            	isValid= false;
                MessageBox.Show(Properties.Resources.SelectPortalWindow_UriError, Properties.Resources.ExceptionWindow_Title);
            }

            if (isValid)
            {
                if (string.IsNullOrEmpty(portalUri))
                {
                    MessageBox.Show(Properties.Resources.SelectPortalWindow_EmptyPortal, Properties.Resources.ExceptionWindow_Title);
                    return;
                }

                //otherwise add it to the list (if not exists)
                if (!manageCommonSettings.GetKnownPortals().Contains(portalUri))
                {
                    // Verification runs asynchronously; the combo box only changes once a site
                    // collection address is found.
                    VerifyNewPortal(portalUri);
                }
                else
                {
                    //or show a messagebox with already exists
                    MessageBox.Show(Properties.Resources.SelectPortalWindow_PortalExists, Properties.Resources.ExceptionWindow_Title);
                }
            }
        }


        /// <summary>
        /// Called from Closing so neither worker thread keeps dispatching work to the window after
        /// it closes.
        /// </summary>
        private void AbortThreads()
        {
            if (loadPortalsThread != null && loadPortalsThread.IsAlive)
            {
                loadPortalsThread.Abort();
            }

            if (verifyPortalThread != null && verifyPortalThread.IsAlive)
            {
                verifyPortalThread.Abort();
            }
        }
        #endregion

        #region initializers

        /// <summary>
        /// Initializes the Gui.
        /// </summary>
        private void InitGui()
        {
            // set title
            this.Title = Properties.Resources.PortalSelectionWindow_Title;
            portalSelectionTitleLabel.Content = Properties.Resources.PortalSelectionWindow_SubTitle;
            portalLabel.Content =
                Properties.Resources.PortalSelectionWindow_PortalLabel;
            addPortalButton.Content = Properties.Resources.AddPortal;
            cancelButton.Content = Properties.Resources.CancelButton;
            okButton.Content = Properties.Resources.OkButton;
            // The animation only appears while a new portal is verified, and OK stays disabled
            // until a portal passes verification.
            this.loadingAnimationImg.Visibility = Visibility.Hidden;
            this.addPortalGrid.Visibility = Visibility.Collapsed;
            this.okButton.IsEnabled = false;
            this.portalComboBox.TabIndex = 1;
            this.okButton.TabIndex = 2;
            this.cancelButton.TabIndex = 3;

            PortalSelectionChanged = false;

            portalComboBox.Focus();
        }


        /// <summary>
        /// The worker thread calls the three delegates below through Dispatcher.Invoke, so they run
        /// on the UI thread and the worker waits for each to finish.
        /// </summary>
        private void InitPortalsCombobox()
        {
            Action<List<string>, string> onFinished = new Action<List<string>, string>((siteCollections, recentPortal) =>
            {

                for (int i = 0; i < siteCollections.Count; i++)
                {
                    //add registered portals
                    var itm = new ComboBoxItem();
                    itm.Content = siteCollections[i];
                    itm.ContextMenu = AddPortalsContextmenu(portalComboBox.Items.Count);
                    portalComboBox.Items.Add(itm);
                    if (itm.Content.Equals(recentPortal))
                    {
                        // Setting SelectedIndex raises PortalComboBox_SelectionChanged before
                        // SelectedPortal is assigned, so the recent portal goes through the
                        // reachability and login checks on load.
                        portalComboBox.SelectedIndex = i;
                        SelectedPortal = recentPortal;
                    }
                }
          
                //add an "Add portal..." postition
                var aditm = new ComboBoxItem();
                aditm.Content = Properties.Resources.AddPortal;
                aditm.FontStyle = FontStyles.Italic;

                portalComboBox.Items.Add(aditm);
                loadingGrid.Visibility = Visibility.Collapsed;
            });



            // Each call advances the bar by one; with 3 known portals the maximum is 4, filled by
            // one call per portal plus the RecentPortal step.
            Action<string> onProgress = new Action<string>((progress) =>
            {
                progressLabel.Content = progress;
                progressBar.Value = progressBar.Value + 1;
            });

            Action<int> setProgressBar = new Action<int>((max) =>
            {
                progressBar.IsIndeterminate = false;
                progressBar.Minimum = 0;
                progressBar.Maximum = max;
            });

            loadingLabel.Content = "Controleren vastgelegde portals";
            loadingGrid.Visibility = Visibility.Visible;

            // Settings are read off the UI thread; only the dispatched delegates touch controls.
            ThreadStart loadPortalsThreadStart = new ThreadStart(() =>
            {
                var knownPortals = manageCommonSettings.GetKnownPortals();

                this.Dispatcher.Invoke(setProgressBar, knownPortals.Count() + 1);

                var distincts = new List<string>();
                // collect all distinct portals with a valid address
                for (var x = 0; x < knownPortals.Count; x++)
                {
                    this.Dispatcher.Invoke(onProgress, $"Controleren portal {knownPortals[x]}");

                    try
                    {
                        // Building a Uri filters out strings that don't parse: the exception is
                        // swallowed and the entry dropped, and duplicate strings are kept once.
                        var uri = new Uri(knownPortals[x]);
                        if (!distincts.Contains(knownPortals[x]))
                        {
                            distincts.Add(knownPortals[x]);
                        }
                    }
                    catch { }
                }

                this.Dispatcher.Invoke(onProgress, "GetSettingValue RecentPortal");
                var recentPortal = manageCommonSettings.GetSettingValue("RecentPortal");
                // Portals are sorted alphabetically before being shown, so the combo box order is
                // not the stored order.
                this.Dispatcher.Invoke(onFinished, distincts.OrderBy(sc => sc).ToList(), recentPortal);
            });

            loadPortalsThread = new Thread(loadPortalsThreadStart);
            loadPortalsThread.Start();
        }

        /// <summary>
        /// The menu name records the item's index for ContextMenu_Combo_RemovePortal_Click.
        /// </summary>
        private ContextMenu AddPortalsContextmenu(int index)
        {
            var aditm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = Properties.Resources.RemovePortal;
            mi.Click += ContextMenu_Combo_RemovePortal_Click;
            aditm.Items.Add(mi);
            aditm.Name = "item" + index.ToString();

            return aditm;
        }

        /// <summary>
        /// Tries cached credentials with two VerifyLogin overloads and falls back to the
        /// credentials window when nothing is cached or both fail; userCancelled can only become
        /// true through that window.
        /// </summary>
        private void VerifyExistingPortal(string portalUri, out bool userCancelled)
        {
            var manageSettings = new ManageCommonSettings();
            var creds = manageSettings.GetCredentialFromCache(portalUri);

            bool goodLogin = false;
            userCancelled = false;
            string loginName;
            if (creds != null)
            {
                goodLogin = CredentialsWindow.VerifyLogin(portalUri, creds.UserName, creds.Password, out loginName);

                if (!goodLogin)
                {
                    goodLogin = CredentialsWindow.VerifyLogin(portalUri, creds.UserName, creds.Password);
                }
            }

            if(!goodLogin)
            {
                string authenticationRealm;
                CredentialsWindow.ShowCredentialWindow(portalUri, portalUri, new CredentialsWindow(), out userCancelled, out loginName, out authenticationRealm);
            }

        }
        
        /// <summary>
        /// On a worker thread, resolves the site collection address for the typed text; an empty
        /// result shows an error, a cancel only hides the animation, and a found address is saved
        /// and added to the combo box.
        /// </summary>
        private void VerifyNewPortal(string portalUri)
        {
            // Captured by the delegates: the worker writes it before invoking onFinished, which
            // reads it.
            string siteCollectionUrl = String.Empty;
            Action onFinished = new Action(() =>
            {
                loadingAnimationImg.Visibility = Visibility.Hidden;
                this.manageCommonSettings.AddPortalSetting(siteCollectionUrl, true);
                var newPortalCombo = new ComboBoxItem();
                newPortalCombo.Content = siteCollectionUrl;
                // Inserting at 0 shifts the other items up by one, so their menu names are
                // renumbered, e.g. "item0" becomes "item1".
                portalComboBox.Items.Insert(0, newPortalCombo);
                foreach (ComboBoxItem comboItem in portalComboBox.Items)
                {
                    if (comboItem.ContextMenu != null)
                    {
                        comboItem.ContextMenu.Name = "item" + portalComboBox.Items.IndexOf(comboItem).ToString();
                    }
                }
                // Selecting the new item raises the selection handler, which checks reachability
                // and login and enables OK.
                portalComboBox.SelectedIndex = 0;
                addPortalGrid.Visibility = Visibility.Collapsed;
            });

            Action onCancelled = new Action(() =>
            {
                loadingAnimationImg.Visibility = Visibility.Hidden;
            });

            ThreadStart verifyPortalThreadStart = new ThreadStart(() =>
            {
                // The worker cannot touch controls directly, so each UI change is dispatched.
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingAnimationImg);
                try
                {
                    bool userCancelled = false;
                    siteCollectionUrl = Utils.DetermineSiteCollectionUrl(portalUri, out userCancelled, this.Dispatcher);
                    if (userCancelled)
                    {
                        this.Dispatcher.Invoke(onCancelled);
                    }
                    else if (String.IsNullOrEmpty(siteCollectionUrl))
                    {
                        this.Dispatcher.Invoke(GlobalResources.HideUIElement, loadingAnimationImg);
                        this.Dispatcher.Invoke(GlobalResources.ShowMessage, Properties.Resources.PortalSelectionWindow_AddPortalError);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, loadingAnimationImg, Properties.Resources.PortalSelectionWindow_AddPortalError, ex);
                }
            });

            verifyPortalThread = new Thread(verifyPortalThreadStart);
            verifyPortalThread.Start();
        }

        private void ShowException(string msg, Exception thrownException)
        {
            ExceptionWindow ew = new ExceptionWindow(msg, thrownException);
            ew.ShowDialog();
        }
        #endregion

        #endregion

        #region Window event handlers

        /// <summary>
        /// InitGui runs first so the texts and the disabled OK button are in place before the
        /// loading thread reports back.
        /// </summary>
        private void SelectPortalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
            InitPortalsCombobox();
            PerformanceLogging.LogMessage("SelectPortalWindow_Loaded");
            PerformanceLogging.InterruptStopwatch();


        }

        private void SelectPortalWindow_Closing(object _sender, CancelEventArgs _e)
        {
            AbortThreads();
        }
        #endregion
    }
}
