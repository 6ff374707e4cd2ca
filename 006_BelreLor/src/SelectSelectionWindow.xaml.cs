/*
 * A dialog that walks the user through choosing a view, optionally a selection set, a selection
 * and its characteristics, then exports the matching data into the active Excel worksheet or a
 * Word document, or, when the source is Outlook, only gathers the view's column names. Every
 * server call runs on its own background thread and sends UI updates back through the window's
 * Dispatcher. Each load's completion callback starts the next one, from views to view columns,
 * then to selection sets or selections; picking a selection may then load characteristics. Shared
 * fields such as selectedViewDetail, selectedSelection and the ObjectId flag carry state between
 * these steps, and EnableOkButton decides from that state whether the export may start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;
using Select = Welrero.CommunicationCentre.WebClients.ExportServiceWS.Selection;
using SelectSet = Welrero.CommunicationCentre.WebClients.ExportServiceWS.SelectionSet;
using Excel = Microsoft.Office.Interop.Excel;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectSelectionWindow.xaml
    /// </summary>
    public partial class SelectSelectionWindow : WccWindow
    {
        #region Properties

        /// <summary>
        /// Administration used to filter selections, selection sets and characteristics on the
        /// server; LoadData sends it only when MultiAdministration equals "multiple", compared
        /// case-insensitively.
        /// </summary>
        public Guid AdministrationIdToFilter { get; set; }

        /// <summary>
        /// Compared with "multiple" after ToLower in LoadData; any other value sends an
        /// Administration whose Id is left at its default.
        /// </summary>
        public string MultiAdministration { get; set; }

        /// <summary>
        /// erhält beim Öffnen des Fensters den Namen der voher gewählten Eigenschaft
        /// Wird beim Schliessen des Fensters mit dem Namen der aktuell gewählten Selektion gefüllt
        /// </summary>
        public string SelectedSelectionName { get; set; }
        /// <summary>
        /// Guid.Empty stands for "no selection chosen"; EnableOkButton keeps the OK button disabled
        /// while it has that value.
        /// </summary>
        public Guid SelectedSelectionId { get; set; }

        /// <summary>
        /// Enthält den Name des ausgewählten Views
        /// </summary>
        public string SelectedView { get; set; }

        /// <summary>
        /// Enthält Liste mit Spaltennamen des selektierten Views
        /// </summary>
        public List<string> ViewColumns { get; set; }

        /// <summary>
        /// Enthält die Dateiadresse auf den File-Share des Servers wo das Office Dokument gespeichert wird
        /// </summary>
        public string DataSourceLocation { get; set; }

        /// <summary>
        /// Enthält die URL zur SCS
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// Enthält den Namen das Worksheets, wo der View am Schluss abgelegt wird
        /// </summary>
        public Excel.Worksheet ActiveWorksheet { get; set; }

        /// <summary>
        /// When true, the selection-set row is shown and LoadViewColumns goes on to
        /// LoadSelectionSets instead of loading selections directly.
        /// </summary>
        public bool ShowSelectionSetSelection { get; set; }
        /// <summary>
        /// Switches three paths: which server function lists the views, whether OK exports data or
        /// only gathers columns, and how loaded characteristics are shown.
        /// </summary>
        public bool SourceIsOutlook { get; set; }

        /// <summary>
        /// Filled by LoadCharacterictics; LoadViewDetails appends each entry's full name to
        /// ViewColumns unless that name is already there.
        /// </summary>
        public List<CharacteristicDetail> LoadedCharacteristics { get; set; }

        /// <summary>
        /// Null or empty means GetView is used without characteristics; otherwise the names are
        /// sent to GetViewWithCharacterictics.
        /// </summary>
        public List<CharacteristicDetail> SelectedCharacteristics { get; set; }

        /// <summary>
        /// Null is sent to the server as DateTime.MinValue; a null date keeps OK disabled only
        /// while a period characteristic is available.
        /// </summary>
        public DateTime? SelectedDateForFiltering { get; set; }
        #endregion

        #region Fields

        /// <summary>
        /// Passed to Utils to read and store the default view of the view combo box.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;

        /// <summary>
        /// Selection last picked in the selection combo box; it is the selection that LoadData and
        /// LoadCharacterictics send to the server.
        /// </summary>
        private Select selectedSelection;

        private SelectSet selectedSelectionSet;

        private ViewDetail selectedViewDetail;

        /// <summary>
        /// Written by the LoadViewColumns thread and read on the UI thread when a selection is
        /// picked; true means characteristics must be loaded before OK can be enabled.
        /// </summary>
        private bool selectedViewContainsObjectIdColumn;

        /// <summary>
        /// True when at least one relevant characteristic has a period value other than empty or
        /// "None"; EnableOkButton then also requires a filter date.
        /// </summary>
        private bool periodCharacteristicAvailable;

        /// <summary>
        /// Holds the thread of LoadViews and also of LoadViewColumns, whichever was started last.
        /// </summary>
        private Thread viewsThread;

        private Thread selectionsThread;

        private Thread detailsThread;

        private Thread selectionSetsThread;

        private Thread loadDataThread;

        private Thread charactericticsThread;
        #endregion

        #region Constructor
        /// <summary>
        /// The view, selection and characteristic controls declared in the XAML exist once
        /// InitializeComponent has run.
        /// </summary>
        public SelectSelectionWindow()
        {
            // The resource culture has to be set before any resource string is read; InitGui reads
            // them when the window is loaded.
            InitializeComponent();
            // Set the culture for resource file according user settings 
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            // The caller sets SourceIsOutlook after construction if needed; it has to be set
            // before the window loads, since LoadViews reads it.
            SourceIsOutlook = false;
            manageCommonSettings = new ManageCommonSettings();
        }
        #endregion

        #region ui event handlers
        /// <summary>
        /// OnRenderSizeChanged is called when the window size is changed - keeps the window centred on its previous position
        /// </summary>
        /// <param name="sizeInfo">Some size info for the window</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Moves the window by half the size change so its centre stays put; for example, a
            // height growing from 300 to 400 gives Top += (300 - 400) / 2, moving it up 50.
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo.HeightChanged)
              this.Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged)
              this.Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The Outlook path only gathers column names and closes the dialog itself, while the
            // other path exports data and closes it by setting DialogResult.
            if (SourceIsOutlook == true)
            {
               LoadViewDetails(SelectedView);
            }
            else
            {
               // Both branches only start a background thread, so the default view below is saved
               // right away and not after the load has finished.
               LoadData();
            }

            // safe the default view in the config file
            Utils.SaveDefaultSelectedView(this.manageCommonSettings, this.viewComboBox, "");
        }

        private void SelectSelectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // InitGui shows the loading grid first, then LoadViews starts the chain of background
            // loads that ends in the selection list.
            InitGui();
            LoadViews();

            // Reset after LoadViews has only been started, so this runs before any selection can
            // have been picked.
            SelectedSelectionId = Guid.Empty;
        }

        private void ViewComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Changing the view makes every earlier selection, characteristic and date choice
            // invalid, so all of them are reset before the new view's columns load.
            this.characteristicsGrid.Visibility = Visibility.Collapsed;
            SelectedSelectionId = Guid.Empty;
            SelectedSelectionName = string.Empty;
            SelectedView = "";
            this.selectedViewDetail = null;

            // The filter date goes back to today on the picker as well as in the property, so the
            // two stay in step.
            this.SelectedDateForFiltering = DateTime.Now;
            this.periodCharacteristicsDatePicker.SetDate(SelectedDateForFiltering);
            this.periodCharacteristicAvailable = false;
            this.SelectedCharacteristics = null; 

            // SelectedIndex is -1 when the list is cleared or replaced, and in that case nothing
            // is loaded.
            if ((sender as System.Windows.Controls.ComboBox).SelectedIndex != -1)
            {
                this.selectedViewDetail = viewComboBox.SelectedItem as ViewDetail;
                SelectedView = this.selectedViewDetail.View;

                // Goes on to selection sets or selections once the server has said whether the
                // view has an ObjectId column.
                LoadViewColumns(SelectedView);
            }
        }

        private void SelectionSetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            // A new set makes the previous selection invalid, so OK stays disabled until a
            // selection from the new list is picked.
            SelectedSelectionId = Guid.Empty;
            SelectedSelectionName = string.Empty;

            this.selectedSelectionSet = (sender as System.Windows.Controls.ComboBox).SelectedItem as SelectSet;
            if (this.selectedSelectionSet != null)
            {
                // Requires selectedViewDetail to be set already, which holds because selection
                // sets are only loaded after a view is chosen; the "all selections" entry with
                // Guid.Empty goes through the type-based query in LoadSelections.
                LoadSelections(this.selectedViewDetail.ViewType, this.selectedSelectionSet);
            }
        }

        private void SelectionComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((sender as System.Windows.Controls.ComboBox).SelectedIndex != -1)
            {
                this.selectedSelection = (sender as System.Windows.Controls.ComboBox).SelectedItem as Select;

                SelectedSelectionName = this.selectedSelection.Name;
                SelectedSelectionId = this.selectedSelection.Id;

                // Only views that have an ObjectId column can be combined with characteristics;
                // LoadCharacterictics calls EnableOkButton itself when it finishes.
                if (this.selectedViewContainsObjectIdColumn == true)
                {
                    LoadCharacterictics(this.selectedSelection);
                }
                else
                {
                    EnableOkButton();
                }
            }
        }
        private void SelectSelectionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops any background load still running, so it cannot keep marshalling updates to a
            // window that is closing.
            AbortThreads();
        }

        private void wccDatePicker_SelectedDateChanged(object sender)
        {
            // SelectedDate can be null when the picker is cleared; EnableOkButton then disables OK
            // if a period characteristic is selected.
            this.SelectedDateForFiltering = (sender as wccDatePicker).SelectedDate;
            EnableOkButton();
        }

        private void SelectCharacteristicsCollectionSelector_SelectedItemsChanged(object sender)
        {
            // Rebuilds the list from the selector each time instead of adding to it, so it always
            // matches the current choice.
            this.SelectedCharacteristics = this.selectCharacteristicsCollectionSelector.SelectedItems.Cast<CharacteristicDetail>().ToList();

           // A characteristic counts as a period characteristic when its CharacteristicValuePeriod
           // is neither null, empty nor "None"; for example periods "None" and "" give false, and
           // any other value in the list gives true and shows the date picker.
           this.periodCharacteristicAvailable = this.SelectedCharacteristics.Count(cd => !string.IsNullOrEmpty(cd.CharacteristicValuePeriod) && !cd.CharacteristicValuePeriod.Equals("None")) != 0;
            this.periodCharacteristicsDatePicker.Visibility = this.periodCharacteristicAvailable ? Visibility.Visible : Visibility.Collapsed;

            EnableOkButton();
        }
        #endregion
        #region helper functions

        /// <summary>
        /// Close all active Threads
        /// </summary>
        private void AbortThreads()
        {
            // Each thread field is null until its load has been started once and may hold a
            // finished thread, so both cases are checked before Abort; the thread's own catch of
            // ThreadAbortException ends it quietly.
            if (this.viewsThread != null)
                if (this.viewsThread.IsAlive == true)
                {
                    viewsThread.Abort();
                }

            if (this.selectionsThread != null)
                if (this.selectionsThread.IsAlive == true)
                {
                    this.selectionsThread.Abort();
                }

            if (this.detailsThread != null)
                if (this.detailsThread.IsAlive == true)
                {
                    this.detailsThread.Abort();
                }

            if (this.selectionSetsThread != null)
            {
                if (this.selectionSetsThread.IsAlive == true)
                {
                    this.selectionSetsThread.Abort();
                }
            }

            if (this.loadDataThread != null)
            {
                if (this.loadDataThread.IsAlive)
                {
                    this.loadDataThread.Abort();
                }
            }

            if (this.charactericticsThread != null)
            {
                if (this.charactericticsThread.IsAlive)
                {
                    this.charactericticsThread.Abort();
                }
            }
        }

        /// <summary>
        /// Enabled or disabled Controls
        /// </summary>
        /// <param name="enabled">bool value true/false to enable or disable them</param>
        private void EnableControls(bool enabled)
        {
            // Enabling does not turn OK on unconditionally; it goes through EnableOkButton, so OK
            // comes back only if the current choices allow it.
            if (enabled) EnableOkButton(); else okButton.IsEnabled = false;
            cancelButton.IsEnabled = enabled;
            viewComboBox.IsEnabled = enabled;
            selectionSetComboBox.IsEnabled = enabled;
            selectionComboBox.IsEnabled = enabled;
        }

        /// <summary>
        /// enables the ok button
        /// </summary>
        private void EnableOkButton()
        {
            // OK needs a view, a selection whose Id is not Guid.Empty, and a date whenever a
            // period characteristic is in play; for example, view "V", a chosen selection and no
            // period characteristic enable it even with a null date.
            this.okButton.IsEnabled = !string.IsNullOrEmpty(SelectedView) && !this.SelectedSelectionId.Equals(Guid.Empty) && ((periodCharacteristicAvailable && this.SelectedDateForFiltering != null) || periodCharacteristicAvailable == false);
        }

        /// <summary>
        /// Sets initial Values of all controls 
        /// </summary>
        private void InitGui()
        {
            // All texts come from resources in the culture set in the constructor, so the labels
            // follow the user's language setting.
            this.Title = Properties.Resources.SelectSelectionWindow_WindowTitle;
            this.headerLabel.Content = Properties.Resources.SelectSelectionWindow_WindowTitle;
            this.selectionSetLabel.Content = Properties.Resources.SelectSelectionWindow_selectionSetLabel;
            this.selectionLabel.Content = Properties.Resources.SelectSelectionWindow_selectionLabel;
            this.noSelectionsLabel.Content = Properties.Resources.SelectSelectionWindow_noSelectionsLabel;
            this.characteristicsLabel.Content = Properties.Resources.SelectSelectionWindow_characteristicsLabel;
            this.selectCharacteristicsCollectionSelector.SelectedItemsLabelText = Properties.Resources.SelectSelectionWindow_selectCharacteristicsCollectionSelector_SelectedItemsLabelText;
            this.periodCharacteristicsDatePicker.infoText = Properties.Resources.SelectSelectionWindow_periodCharacteristicsTextBlock;
            this.periodCharacteristicsDatePicker.SetCulture(Properties.Settings.Default.UsedCulture);
            this.periodCharacteristicsDatePicker.SetDate(DateTime.Now);

            // The description text differs depending on whether a target worksheet was handed in.
            if (this.ActiveWorksheet != null)
            {
                this.descriptionTextBlock.Text = Properties.Resources.SelectSelectionWindow_Title_Description;
            }
            else
            {
                this.descriptionTextBlock.Text = Properties.Resources.SelectSelectionWindow_Title_DescriptionExcel;
            }

            // The selection-set row is only shown when the caller asked for it, which matches the
            // branch taken in LoadViewColumns.
            this.selectionSetGrid.Visibility = this.ShowSelectionSetSelection ? Visibility.Visible : Visibility.Collapsed;

            // The loading grid starts visible because LoadViews runs right after InitGui; the
            // other indicators and the characteristics area stay hidden until their own loads run.
            this.loadingGrid.Visibility = Visibility.Visible;
            this.loadingSelectionsImg.Visibility = Visibility.Hidden;
            this.okAnimationImg.Visibility = Visibility.Hidden;
            this.noSelectionsLabel.Visibility = Visibility.Hidden;
            this.characteristicsGrid.Visibility = Visibility.Collapsed;

            // With nothing chosen yet, this leaves OK disabled.
            EnableOkButton();
        }

        /// <summary>
        /// Loads the data to the Office Document
        /// </summary>
        private void LoadData()
        {
            // Runs on the UI thread through Dispatcher.Invoke, because the worker thread must not
            // touch WPF controls directly.
            Action<string> setText = delegate (string t)
            {
                this.loadingTextBlock.Text = t;
            };

            // Setting DialogResult on a window opened with ShowDialog closes it and returns the
            // value to the caller.
            Action<bool> onReturn = delegate (bool b)
            {
                this.DialogResult = b;
            };

            ThreadStart threadload = delegate ()
            {
                // Each UI change from the worker thread goes through Dispatcher.Invoke, which
                // waits until the UI thread has run it.
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);

                // The step text is also added to error messages, so a failure names the step that
                // was running.
                string stepExport = Properties.Resources.DownloadingData_Step1;
                this.Dispatcher.Invoke(setText, stepExport);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        Administration admin = new Administration();
                        // With a single administration the Administration object is sent with a
                        // default Id; only in multi-administration mode does it carry the filter
                        // Id.
                        if (this.MultiAdministration.ToLower() == "multiple")
                        {
                            admin.Id = this.AdministrationIdToFilter;
                        }


                        // Loads the view with the wished characteristics //
                        DataTable qdt = null;

                        // With characteristics chosen, the server builds the table with their
                        // names and the filter date, and a null date is sent as DateTime.MinValue.
                        if (this.SelectedCharacteristics != null && this.SelectedCharacteristics.Count() > 0)
                        {
                            qdt = webClient.ExportService.GetViewWithCharacterictics(this.selectedSelection, this.SelectedView, admin,
                                this.SelectedCharacteristics.Select(c => c.Name).ToArray(), (this.SelectedDateForFiltering == null ? DateTime.MinValue : this.SelectedDateForFiltering.Value));
                        }
                        else
                        {
                            // Loads the view without characteristics
                            qdt = webClient.ExportService.GetView(this.selectedSelection, this.SelectedView, admin);

                            // Without characteristics the ObjectId column is not wanted in the
                            // document; a DataTable refuses to remove a column that belongs to its
                            // primary key, so the key is cleared first.
                            if (qdt.Columns.Contains("ObjectId"))
                            {
                                // need to delete primary key constrains first before removing the column
                                qdt.PrimaryKey = null;
                                qdt.Columns.Remove("ObjectId");
                            }
                        }

                        // A given worksheet means Excel output; otherwise the data goes to Word,
                        // and the returned file location is kept in DataSourceLocation for the
                        // caller.
                        if (this.ActiveWorksheet != null)
                        {
                            Utils.AddDataExcel(this.Dispatcher, setText, qdt, this.ActiveWorksheet, selectedSelection.Name, stepExport);
                        }
                        else
                        {
                            this.DataSourceLocation = Utils.AddDataWord(this.Dispatcher, setText, qdt, selectedSelection.Name, stepExport);
                        }

                        // Wait a moment...to have a good animation
                        Thread.Sleep(1000);

                        // Only reached after the export succeeded; on an error the dialog stays
                        // open with the message shown in the loading grid.
                        this.Dispatcher.Invoke(onReturn, true);
                    }
                }
                catch (ThreadAbortException)
                {
                    // Thread.Abort from AbortThreads lands here; returning ends the thread without
                    // showing an error, while the finally block still runs.
                    return;
                }
                catch (Exception e)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.ErrorWhileCommunicatingWithServer + "(" + stepExport + ")", e);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadData: " + Properties.Resources.ErrorWhileCommunicatingWithServer + "(" + stepExport + ")", e);
                }
                finally
                {
                    // Runs on success, error and abort alike, so the loading overlay never stays
                    // on.
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingGrid);
                }
            };

            this.loadDataThread = new Thread(threadload);
            this.loadDataThread.Start();
        }

        /// <summary>
        /// Loads view columns for a view
        /// </summary>
        /// <param name="selectedView">selected view</param>
        private void LoadViewColumns(string selectedView)
        {
            // The worker thread cannot call EnableControls directly, so it passes this wrapper to
            // Dispatcher.Invoke.
            Action<bool> invokeEnableControls = delegate (bool b)
            {
                EnableControls(b);
            };

            Action onFinished = delegate ()
            {
                // selected view contains object id column wich is a passed parameter for
                // available selections withing a slection set if selection sets will be used
                // if selection sets will be used this.selectedViewcontainsobjectidcolumn will be set in load selections again
                // because object id will be added again for the search for selections
                // if no selection sets will be used load selection with no selection set as parameter will be called
                if (this.ShowSelectionSetSelection == true)
                {
                    // The "all selections" entry sends no set to LoadSelections, so the ObjectId
                    // flag from this load still applies when a selection is chosen.
                    LoadSelectionSets(this.selectedViewDetail.ViewType);
                }
                else
                {
                    LoadSelections(this.selectedViewDetail.ViewType, null);
                }
            };

            ThreadStart threadLoad = delegate ()
            {
                // Controls are locked during the query so the view cannot change while its columns
                // are being checked.
                this.Dispatcher.Invoke(invokeEnableControls, false);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // The flag is true if any returned column name is exactly "ObjectId",
                        // compared case-sensitively.
                        this.selectedViewContainsObjectIdColumn = webClient.ExportService.GetSqlViewColumns(selectedView).Count(str => str.Equals("ObjectId")) > 0;
                        // onFinished starts the next load before the finally below re-enables the
                        // controls; the next thread disables them again once it runs.
                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // The message shown is the general view-loading error, while the log entry
                    // names the column step.
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.SelectViewWindow_LoadViewsError, e);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadViewColums: " + Properties.Resources.SelectViewWindow_LoadViewColumsError, e);
                }
                finally
                {
                    this.Dispatcher.Invoke(invokeEnableControls, true);
                }
            };

            this.viewsThread = new Thread(threadLoad);
            this.viewsThread.Start();
        }

        /// <summary>
        /// Loads the views to the View-CobmoboBox
        /// </summary>
        private void LoadViews()
        {
            // Filled on the worker thread and read in onFinished; Dispatcher.Invoke blocks until
            // onFinished has run, so the list is complete when it is read.
            List<ViewDetail> loadedViews = new List<ViewDetail>();

            Action<bool> invokeEnableControls = delegate (bool b)
            {
                EnableControls(b);
            };

            Action onFinished = delegate ()
            {
                this.loadingGrid.Visibility = Visibility.Collapsed;

                if (loadedViews != null)
                {
                    // The stored default view is selected in the combo box, and its columns are
                    // then loaded the same way a manual choice would load them.
                    viewComboBox.ItemsSource = loadedViews;

                    Utils.LoadDefaultSelectedView(this.manageCommonSettings, this.viewComboBox, "");

                    this.selectedViewDetail = viewComboBox.SelectedItem as ViewDetail;
                    SelectedView = this.selectedViewDetail.View;

                    LoadViewColumns(SelectedView);

                   
                }
            };

            // Set on the UI thread before the worker starts, so the overlay has its text from the
            // beginning.
            this.loadingTextBlock.Text = Properties.Resources.SelectSelectionWindow_LoadingViews;

            ThreadStart threadLoad = delegate ()
            {
                this.Dispatcher.Invoke(invokeEnableControls, false);

                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        string[] retStrings;

                        // The Outlook path and the document path ask the server for different
                        // function lists.
                        if (this.SourceIsOutlook == true)
                        {
                            retStrings = webClient.ExportService.GetSelectionSqlFunctions();
                        }
                        else
                        {
                            retStrings = webClient.ExportService.GetSqlFunctionsForViews("");
                        }

                        
                        // Each returned name is wrapped in a ViewDetail, which supplies View, Name
                        // and ViewType to the later steps.
                        retStrings.ToList().ForEach(view =>
                        {
                            ViewDetail viewDetails = new ViewDetail(view);
                            loadedViews.Add(viewDetails);
                        });

                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.SelectViewWindow_LoadViewsError, e);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadViews: " + Properties.Resources.SelectViewWindow_LoadViewsError, e);
                }
                finally
                {
                    this.Dispatcher.Invoke(invokeEnableControls, true);
                }
            };

            this.viewsThread = new Thread(threadLoad);
            this.viewsThread.Start();
        }

        /// <summary>
        /// Loads detailed informations about the view (viewtype is only important to get the operations)
        /// </summary>
        /// <param name="view">string name of the view</param>
        private void LoadViewDetails(string view)
        {
            // Closes the window that hosts this control through GetWindow, after the columns have
            // been gathered.
            Action onFinished = delegate ()
            {
                this.okAnimationImg.Visibility = Visibility.Hidden;
                var dlg = Window.GetWindow(this);
                dlg.DialogResult = true;
                dlg.Close();
            };

            ThreadStart threadLoad = delegate ()
            {
                // Only the OK animation is shown here, and not the loading grid, because the
                // dialog closes as soon as this load succeeds.
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.okAnimationImg);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // Reads the SelectedView property, which OkButton_Click also passes in as
                        // the parameter.
                        ViewColumns = (webClient.ExportService.GetSqlViewColumns(SelectedView)).ToList();
                        if (LoadedCharacteristics != null)
                        {
                            // Characteristic columns are added after the view's own columns and
                            // skipped when the same name already exists; for example [ObjectId,
                            // Name] with characteristic "A" becomes [ObjectId, Name, A] and then
                            // [Name, A].
                            LoadedCharacteristics.ForEach(ch =>
                            {
                                if (!ViewColumns.Contains(ch.CharacteristicFullName))
                                {
                                    ViewColumns.Add(ch.CharacteristicFullName);
                                }
                            });
                        }

                        // List.Remove takes out the first matching entry, so ObjectId is dropped
                        // from the columns handed back to the caller.
                        if (ViewColumns.Contains("ObjectId"))
                        {
                            ViewColumns.Remove("ObjectId");
                        }

                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // On failure the window stays open and the animation is hidden again, so the
                    // user can try another choice.
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, String.Format(Properties.Resources.SelectSelectionWindow_LoadViewsDetailsError, SelectedView, e.Message), e);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.okAnimationImg);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadViewDetails: " + String.Format(Properties.Resources.SelectSelectionWindow_LoadViewsDetailsError, SelectedView, e.Message), e);
                }
            };

            this.detailsThread = new Thread(threadLoad);
            this.detailsThread.Start();
        }

        /// <summary>
        /// With no set, or with the "all selections" entry whose Id is Guid.Empty, selections are
        /// queried by business object type and administration; otherwise the server returns the
        /// members of the chosen set.
        /// </summary>
        private void LoadSelections(string businessObjectTypeName, SelectSet selectionSet = null)
        {
            // Assigned on the worker thread and read in onFinished; because Dispatcher.Invoke
            // waits for onFinished, the value is set before it is read.
            Select[] selections = null;

            Action<string> setText = delegate (string t)
            {
                this.loadingTextBlock.Text = t;
            };

            Action<bool> invokeEnableControls = delegate (bool b)
            {
                EnableControls(b);
            };

            Action onFinished = delegate ()
            {
                this.loadingSelectionsImg.Visibility = Visibility.Hidden;
                this.loadingGrid.Visibility = Visibility.Collapsed;

                // A non-empty result is shown sorted by name; an empty or null result hides the
                // combo box and shows a message naming the view or the chosen set.
                if (selections != null && selections.Count() > 0)
                {
                    this.selectionComboBox.ItemsSource = selections.OrderBy((sel) => sel.Name);
                    this.noSelectionsLabel.Visibility = Visibility.Hidden;
                    this.selectionComboBox.Visibility = Visibility.Visible;
                }
                else
                {
                    this.noSelectionsLabel.Content = String.Format(Properties.Resources.SelectSelectionWindow_noSelectionsLabel, (selectionSet == null || selectionSet.Id.Equals(Guid.Empty)) ? this.selectedViewDetail.Name : selectionSet.Name);
                    this.noSelectionsLabel.Visibility = Visibility.Visible;
                    this.selectionComboBox.Visibility = Visibility.Hidden;
                }
            };

            ThreadStart threadLoad = delegate ()
            {
                // The four UI steps run in order on the UI thread: lock controls, set the text,
                // show the overlay, show the spinner.
                this.Dispatcher.Invoke(invokeEnableControls, false);
                this.Dispatcher.Invoke(setText, Properties.Resources.SelectSelectionWindow_LoadingSelections);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingSelectionsImg);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // The same Guid.Empty test as in onFinished, so the message names the view
                        // exactly when the type query was used.
                        if (selectionSet == null || selectionSet.Id.Equals(Guid.Empty))
                        {
                            selections = webClient.ExportService.GetSelectionsForType(businessObjectTypeName, AdministrationIdToFilter);
                        }
                        else
                        {
                            selections = webClient.ExportService.GetSelections(selectionSet);
                        }

                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // The loading spinner is hidden separately because the error display only
                    // covers the loading grid.
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.SelectViewWindow_LoadSelectionsError, e);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingSelectionsImg);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadSelections: " + Properties.Resources.SelectViewWindow_LoadViewsError, e);
                }
                finally
                {
                    this.Dispatcher.Invoke(invokeEnableControls, true);
                }
            };

            this.selectionsThread = new Thread(threadLoad);
            this.selectionsThread.Start();
        }
        /// <summary>
        /// Loads the selection sets for the view's business object type and puts a synthetic "all
        /// selections" entry with Guid.Empty at the top of the list.
        /// </summary>
        private void LoadSelectionSets(string businessObjectTypeName)
        {
            // Assigned on the worker thread and read inside the Invoke call, in the same way as
            // the selections in LoadSelections.
            SelectSet[] selectionSets = null;

            Action<string> setText = delegate (string t)
            {
                this.loadingTextBlock.Text = t;
            };

            Action<bool> invokeEnableControls = delegate (bool b)
            {
                EnableControls(b);
            };

            Action onFinished = delegate ()
            {
                this.loadingSelectionSetsImg.Visibility = Visibility.Hidden;
                this.loadingGrid.Visibility = Visibility.Collapsed;
                if (selectionSets != null)
                {
                    // Create "Single Selection" SelectionSet
                    SelectSet  singleSelectionSet = new SelectSet();
                    // Its Guid.Empty Id is what LoadSelections and its message use to recognise
                    // the "all selections" entry.
                    singleSelectionSet.Description = Properties.Resources.SelectViewWindow_AllSelectionsSelectionSetDescription;
                    singleSelectionSet.Name = Properties.Resources.SelectViewWindow_AllSelectionsSelectionSetName;
                    singleSelectionSet.Id = Guid.Empty;

                    // Only the real sets are sorted by name; the synthetic entry is inserted
                    // afterwards so it always stays first.
                    List<SelectSet> sortedSelectionSets = selectionSets.OrderBy((sel) => sel.Name).ToList();

                    // add Single Selection Set on top
                    sortedSelectionSets.Insert(0, singleSelectionSet);

                    // Replacing the items clears the set selection, and selections for a set load
                    // only once the user picks one.
                    this.selectionSetComboBox.ItemsSource = sortedSelectionSets;

                    // With a target worksheet, the selections of the whole type are loaded at once
                    // without waiting for a set to be chosen.
                    if (this.ActiveWorksheet != null)
                    {
                        LoadSelections(businessObjectTypeName);
                    }
                }
            };

            ThreadStart threadLoad = delegate ()
            {
                this.Dispatcher.Invoke(invokeEnableControls, false);
                this.Dispatcher.Invoke(setText, Properties.Resources.SelectSelectionWindow_LoadingSelectionSets);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingSelectionSetsImg);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // Filtered by the view's business object type and the administration Id.
                        selectionSets = webClient.ExportService.GetSelectionSets(businessObjectTypeName, AdministrationIdToFilter);
                        this.Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.SelectViewWindow_LoadSelectionSetError, e);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingSelectionSetsImg);
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadSelectionSets: " + Properties.Resources.SelectViewWindow_LoadSelectionSetError, e);
                }
                finally
                {
                    this.Dispatcher.Invoke(invokeEnableControls, true);
                }
            };

            this.selectionSetsThread = new Thread(threadLoad);
            this.selectionSetsThread.Start();
        }

        /// <summary>
        /// The query below uses the field selectedSelection, which
        /// SelectionComboBox_SelectionChanged sets to the same selection just before calling this
        /// method.
        /// </summary>
        private void LoadCharacterictics(Select selection)
        {
            Action<string> setText = delegate (string t)
            {
                this.loadingTextBlock.Text = t;
            };

            Action<bool> invokeEnableControls = delegate (bool b)
            {
                EnableControls(b);
            };

            // Runs on the UI thread; the Dispatcher.Invoke calls inside it run at once because
            // they already are on that thread.
            Action<List<CharacteristicDetail>> onFinished = delegate (List<CharacteristicDetail> characteristicDetails)
            {
                this.loadingGrid.Visibility = Visibility.Collapsed;

                // Stored for LoadViewDetails, which adds these names to the column list on the
                // Outlook path.
                this.LoadedCharacteristics = characteristicDetails;

                // characteristic source is Outlook
                if (SourceIsOutlook == true)
                {
                    // Outlook cannot choose characteristics, so the date picker depends on all
                    // loaded characteristics; the grid is shown only if one of them has a period,
                    // because the date is then needed.
                    this.periodCharacteristicAvailable = this.LoadedCharacteristics.Count(cd => !string.IsNullOrEmpty(cd.CharacteristicValuePeriod) && !cd.CharacteristicValuePeriod.Equals("None")) != 0;

                    this.periodCharacteristicsDatePicker.Visibility = this.periodCharacteristicAvailable ? Visibility.Visible : Visibility.Collapsed;
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement,this.selectCharacteristicsCollectionSelector); 

                    if (periodCharacteristicAvailable)
                    {
                        this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.characteristicsGrid);
                    }
                }
                else // characteristic source is Excel or Word
                {
                    // For Excel and Word the user chooses characteristics; earlier choices are
                    // cleared, and the date picker stays hidden until a chosen characteristic has
                    // a period.
                    this.selectCharacteristicsCollectionSelector.DataSource = characteristicDetails;

                    if (this.selectCharacteristicsCollectionSelector.SelectedItems != null)
                    {
                        this.selectCharacteristicsCollectionSelector.SelectedItems.Clear();
                    }

                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.periodCharacteristicsDatePicker);

                    // An empty result leaves the characteristics area collapsed, and OK then
                    // depends only on the view and the selection.
                    if (characteristicDetails.Count > 0)
                    {
                        this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.characteristicsGrid);
                    }
                }

                // Cleared in place rather than set to null, so LoadData sees an empty list and
                // uses GetView until the user picks again.
                if (this.SelectedCharacteristics != null)
                {
                    this.SelectedCharacteristics.Clear();
                }
           
                this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingSelectionsImg);
                // Called last so OK reflects the new period flag and the cleared characteristic
                // choice.
                EnableOkButton();
            };

            // This text is replaced with the selections text as soon as the worker thread starts.
            this.loadingTextBlock.Text = Properties.Resources.SelectSelectionWindow_LoadingCharacterictics;

            ThreadStart threadStart = delegate ()
            {
                this.Dispatcher.Invoke(invokeEnableControls, false);
                this.Dispatcher.Invoke(setText, Properties.Resources.SelectSelectionWindow_LoadingSelections);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingGrid);
                this.Dispatcher.Invoke(GlobalResources.ShowUIElement, this.loadingSelectionsImg);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // The server returns the characteristic columns of the chosen selection
                        // for the administration, and they are sorted by group name so related
                        // entries stand together.
                        List<CharacteristicDetail> characteristicDetails = webClient.ExportService.GetCharacteristicColumnsForSelection(this.selectedSelection, this.AdministrationIdToFilter).ToList();
                        characteristicDetails = characteristicDetails.OrderBy(cd => cd.CharacteristicGroupName).ToList();
                        this.Dispatcher.Invoke(onFinished, characteristicDetails);
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort during the server call ends the thread quietly; the finally still
                    // re-enables the controls.
                    return;
                }
                catch (Exception e)
                {
                    this.Dispatcher.Invoke(GlobalResources.ShowError, this.loadingGrid, Properties.Resources.SelectViewWindow_LoadCharactericticsError, e);
                    this.Dispatcher.Invoke(GlobalResources.HideUIElement, this.loadingSelectionsImg);
                    // The log entry uses the LoadSelections label and the view error text, while
                    // the user sees the characteristics error.
                    Utils.LogMessage(SiteCollectionUrl, "Unknown", "SelectSelectionWindow", "LoadSelections: " + Properties.Resources.SelectViewWindow_LoadViewsError, e);
                }
                finally
                {
                    this.Dispatcher.Invoke(invokeEnableControls, true);
                }
            };

            // Kept in a field so AbortThreads can stop it when the window closes.
            this.charactericticsThread = new Thread(threadStart);
            this.charactericticsThread.Start();
        }

        #endregion
    }
}
