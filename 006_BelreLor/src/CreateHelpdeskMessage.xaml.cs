/*
 * Builds a Wpf page that turns an Outlook mail item into a helpdesk message record and then hands
 * it to a save page. Loading starts in InitGui. InitDetails loads message types on a worker
 * thread, and when they arrive it starts InitReceiver. When the receiver is known, InitReceiver
 * starts InitSender. InitHelpdesks and the date filters load alongside that chain. Each worker
 * thread passes its results back to the UI thread through Dispatcher.Invoke. The sender, receiver
 * and party fields, together with the two "changed by code" flags, are shared between the loaders
 * and the selection handlers. EnableNextButton decides when the user can go on, and
 * NextButton_Click builds the message with CreateMessage.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welrero.CommunicationCentre.Foundation.Query;
using Expression = Welrero.CommunicationCentre.Foundation.Query.Expression;
using Welrero.CommunicationCentre.WebClients;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for CreateHelpdeskMessage.xaml
    /// </summary>
    public partial class CreateHelpdeskMesssage : System.Windows.Navigation.PageFunction<string>
    {
        /// <summary>
        /// Created once, before InitializeComponent, and reused to read and write the date-filter
        /// and "definitive by default" settings. InitHelpdeskCombobox and the helpdesk handler
        /// create their own instances instead.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;
        /// <summary>
        /// The employee record chosen as receiver. It is first set from the current user's employee
        /// in InitReceiver and later replaced by the user's pick in the employees combo box.
        /// CreateMessage takes its "Id", and the department handler takes its "Organization".
        /// </summary>
        private Dictionary<string, object> receiver;
        /// <summary>
        /// Sender party records. The code keeps them as one of three shapes: a person alone, an
        /// organization alone with an optional free-text contact, or an employee plus the
        /// organization it belongs to. SearchParty_Return clears the other two fields when it sets
        /// one of them, and CreateMessage and GetPartyIdToFilter check them in the order person,
        /// employee, organization.
        /// </summary>
        private Dictionary<string, object> senderOrganization;
        private Dictionary<string, object> senderEmployee;
        private Dictionary<string, object> senderPerson;
        /// <summary>
        /// Free-text contact name typed when the "other sender" entry is chosen. It only counts
        /// when the sender is an organization without an employee: EnableNextButton then requires
        /// it to be non-empty, and CreateMessage stores it as "SenderRemark".
        /// </summary>
        private string otherSender = "";
        /// <summary>
        /// Id of the sender party whose earlier top-level messages are listed in reaction mode.
        /// Guid.Empty means no party is known yet, and in that case the callers skip
        /// RetrieveOpenMessages.
        /// </summary>
        private Guid PartyIdToFilter { get; set; } = Guid.Empty;
        /// <summary>
        /// Backing field of AdministrationIdToFilter. Guid.Empty turns off every administration
        /// condition in the queries below, and any other value restricts types, helpdesks,
        /// employees, departments, organizations and messages to that administration.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
        /// <summary>
        /// Set after WccWindow.ScaleWindow has resized the page, so that the SizeChanged event this
        /// resize raises is skipped once instead of scaling again.
        /// </summary>
        private bool resizedByScaleWindow = false;
        /// <summary>
        /// Per-page caches. allDepartments is filled once in InitReceiver and ends with a "none"
        /// entry whose Id is Guid.Empty. allEmployees holds every employee of the receiver's
        /// organization and is loaded only when a department-less receiver or the "none" department
        /// needs it. Once loaded, FetchDepartmentEmployees filters it in memory instead of
        /// querying.
        /// </summary>
        private List<Dictionary<string, object>> allDepartments = null;
        private List<Dictionary<string, object>> allEmployees = null;
        /// <summary>
        /// Set to true just before the code itself assigns a SelectedValue, so the matching
        /// SelectionChanged handler skips its user-driven work (loading employees, or re-syncing
        /// the department). The handler then resets the flag to false.
        /// </summary>
        private bool departmentChangedByCode = false;
        private bool employeeChangedByCode = false;
        /// <summary>
        /// Setting keys that store the date range as day offsets relative to today, not as fixed
        /// dates. This way the range moves along with the current day between sessions.
        /// </summary>
        private const string numberOfDaysBackwardSetting = "Message_StartDate_NumberOfDaysBackward";
        private const string numberOfDaysForwardSetting = "Message_EndDate_NumberOfDaysForward";

        /// <summary>
        /// References to the worker threads, kept so that AbortThreads and
        /// KeywordTextBox_TextChanged can stop a thread that is still running. searchThread only
        /// serves as a debounce timer for keyword typing.
        /// </summary>
        private Thread initDetailsThread;
        private Thread initHelpdeskThread;
        private Thread initSenderThread;
        private Thread initReceiverThread;
        private Thread departmentsThread;
        private Thread searchThread;

        /// <summary>
        /// Needs the mail item, the administration filter (Guid.Empty for none) and the site
        /// collection url before InitGui runs. The background loaders started from InitGui read all
        /// three, so they must be set first.
        /// </summary>
        public CreateHelpdeskMesssage(MailItem item, Guid administrationIdtoFilter, string siteCollectionUrl)
        {
            manageCommonSettings = new ManageCommonSettings();
            InitializeComponent();

            // The page is created for received mail. OutgoingMail is set to false here, and
            // InitSender and CreateMessage read it later to choose between the recipient-based and
            // the sender-based path.
            Mailitem = item;
            OutgoingMail = false;
            AdministrationIdToFilter = administrationIdtoFilter;
            SiteCollectionUrl = siteCollectionUrl;
            InitGui();
        }

        public MailItem Mailitem { get; set; }

        public bool OutgoingMail { get; set; }

        public Guid AdministrationIdToFilter
        {
            get => _administrationIdToFilter;
            set => _administrationIdToFilter = value;
        }

        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// Helpdesk to store on the message. In new-contact mode it is set from the helpdesk combo
        /// box; in reaction mode it is taken from the selected earlier message. Null leaves
        /// "Helpdesk" out of the message.
        /// </summary>
        public Guid? SelectedHelpdeskId { get; set; }

        /// <summary>
        /// The earlier message picked in the list. NextButton_Click passes it on as MainMessage
        /// when a reaction or internal reaction is being saved.
        /// </summary>
        public MessageDetail SelectedMessage { get; set; }

        /// <summary>
        /// Stops the details, receiver, sender and department loaders if they are still alive. Each
        /// of these loaders catches ThreadAbortException and returns quietly, so an abort shows no
        /// error dialog and no callback runs on the UI thread.
        /// </summary>
        internal void AbortThreads()
        {
            if (initDetailsThread != null && initDetailsThread.IsAlive)
                initDetailsThread.Abort();

            if (initReceiverThread != null && initReceiverThread.IsAlive)
                initReceiverThread.Abort();

            if (initSenderThread != null && initSenderThread.IsAlive)
                initSenderThread.Abort();

            if (departmentsThread != null && departmentsThread.IsAlive)
                departmentsThread.Abort();
        }

        /// <summary>
        /// Fills the labels from the resource strings, restores the "definitive by default"
        /// checkbox, and disables the page behind the loading overlay. It then starts the loaders.
        /// The page is only enabled again when the sender step of the InitDetails chain finishes.
        /// </summary>
        private void InitGui()
        {
            // KeepAlive keeps this page instance in the navigation journal. This way, navigating
            // to SearchParty and returning through SearchParty_Return finds the same fields and
            // combo box state.
            KeepAlive = true;

            Title = BelreLor.Properties.Resources.CreateHelpdeskMesssage_titlelabel;
            titleLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_titlelabel;

            employeeLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_employeeLabel;
            departmentLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_departmentLabel;

            messsageTypeLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_messsageTypeLabel;
            helpdeskLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_helpdeskLabel;

            contactTypeOrganizationRadioButton.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_contactTypeOrganizationRadioButton;
            contactTypePersonRadioButton.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_contactTypePersonRadioButton;
            organizationLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_organizationLabel;
            personLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_personLabel;
            personContentLabel.Content = "-";
            contactPersonLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_contactPersonLabel;
            otherContactPersonLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_otherContactPersonLabel;
            nextButton.Content = BelreLor.Properties.Resources.NextButton;

            detailsLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_detailsLabel;
            senderDetailsLabel.Content = BelreLor.Properties.Resources.CreateHelpdeskMesssage_senderDetailsLabel;
            organizationContentLabel.Content = "-";

            // The setting is stored as the text of a nullable bool (see NextButton_Click). Only
            // the exact text "True" checks the box; any other value, or a missing one, leaves the
            // box in its default state.
            if (manageCommonSettings.GetSettingValue("SaveMessagesDefinitiveByDefault") == "True")
                makeDefinitiveCheckBox.IsChecked = true;

            // The whole page stays disabled and Next stays off until InitSender's completion
            // callback sets IsEnabled back to true. This keeps the user from acting on half-loaded
            // combo boxes.
            IsEnabled = false;
            loadingGrid.Visibility = Visibility.Visible;
            nextButton.IsEnabled = false;

            
            // InitDetails begins a chain: message types, then receiver, then sender. InitHelpdesks
            // runs on its own thread at the same time. InitDateFilters runs on the UI thread right
            // away.
            InitDetails();
            InitHelpdesks();            
            InitDateFilters();
        }       

        /// <summary>
        /// Loads the message types on a worker thread. When they arrive, the UI thread fills the
        /// combo box and then starts InitReceiver, so the receiver lookup always begins after the
        /// types are shown.
        /// </summary>
        private void InitDetails()
        {
            // Runs on the UI thread through Dispatcher.Invoke. This is the only place that starts
            // InitReceiver, which makes the type load step one of the loading chain.
            Action<List<Dictionary<string, object>>> onFinished_step1 = delegate (List<Dictionary<string, object>> types)
            {
                InitMessageTypeCombobox(types);
                InitReceiver();
            };

            // Hides the overlay and shows the error dialog, but does not enable the page. After a
            // failure here the page therefore stays disabled.
            Action<string, Exception> onError = delegate (string msg, Exception ex)
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                ShowException(msg, ex);
            };

            loadingGrid.Visibility = Visibility.Visible;
            loadingTextBlock.Text = BelreLor.Properties.Resources.CreateHelpdeskMesssage_GetMessageTypes;
            ThreadStart threadStart = delegate
            {
                try
                {
                    using (var ef = new ExpressionBuilder())
                    {
                        var messageTypes = new List<Dictionary<string, object>>();

                        // Without an administration filter, every type with an Id matches. With a
                        // filter, a type matches when it has no administration or belongs to the
                        // given one, so shared types still appear for every administration.
                        Expression query = AdministrationIdToFilter == Guid.Empty ? ef["Id"].IsNotNull() : ef["Administration"]["Id"].IsNull().Or(ef["Administration"]["Id"].Is(AdministrationIdToFilter));
                        query = (query as IOrderExpressionBase).OrderBy(ef["Name"]);
                        // The view columns are added in order and then renamed by position. Index
                        // 0 becomes "Id" and index 1 becomes "Name", which are the keys
                        // InitMessageTypeCombobox reads from each returned dictionary.
                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Name"]);
                        ef.View[0].Expression.Name = "Id";
                        ef.View[1].Expression.Name = "Name";
                        messageTypes = Utils.FetchBusinessObjects(SiteCollectionUrl, "MessageType", query).ToList();

                        // The worker thread may not touch WPF controls, so the result list is
                        // passed to the UI thread. Dispatcher.Invoke blocks the worker until the
                        // callback has run.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished_step1, messageTypes);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // The error is shown on the UI thread and also logged, with "UNKNOWN" as the
                    // user, because the current user has not been determined at this stage.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.ErrorLoadingMessagetypes, ex);
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMesssage", BelreLor.Properties.Resources.ErrorLoadingMessagetypes, ex);
                }
            };
            // The thread is kept in initDetailsThread so AbortThreads can stop it.
            initDetailsThread = new Thread(threadStart);
            initDetailsThread.Start();
        }

        /// <summary>
        /// Turns the returned rows into an Id-to-name dictionary used as the combo box source. Each
        /// item is therefore a KeyValuePair, and other handlers cast SelectedItem to that type. Two
        /// rows with the same Id make Dictionary.Add throw.
        /// </summary>
        private void InitMessageTypeCombobox(List<Dictionary<string, object>> messageTypes)
        {
            // Looks for a type whose name is exactly "E-mail" (case-sensitive) so it can be
            // preselected. If no such type exists, nothing is selected and Next stays disabled
            // until the user picks one.
            var foundEmailMessageType = messageTypes.FirstOrDefault(mt => mt["Name"].ToString().Equals("E-mail"));

            Dictionary<Guid, string> items = new Dictionary<Guid, string>();
            foreach (Dictionary<string, object> messageType in messageTypes)
            {
                items.Add(new Guid(messageType["Id"].ToString()), messageType["Name"].ToString());
            }

            messageTypeComboBox.ItemsSource = items;
            messageTypeComboBox.DisplayMemberPath = "Value";
            // SelectedItem is set to the pair copied out of the dictionary. KeyValuePair compares
            // by value, so it matches the item that is already in the source.
            if (foundEmailMessageType != null)
            {
                var foundEmailMessageTypeGuid = new Guid(foundEmailMessageType["Id"].ToString());
                var valueFromdictionary = items.FirstOrDefault(i => i.Key == foundEmailMessageTypeGuid);
                messageTypeComboBox.SelectedItem = valueFromdictionary;
            }
        }

        /// <summary>
        /// Loads helpdesks with the same administration rule as the message types, plus the
        /// UsedForDefaultMessages flag. This load is not part of the receiver and sender chain, and
        /// its result is only used to fill and preselect the helpdesk combo box.
        /// </summary>
        private void InitHelpdesks()
        {
            Action<List<Dictionary<string, object>>> onFinished_step2 = delegate (List<Dictionary<string, object>> helpdesks)
            {
                InitHelpdeskCombobox(helpdesks);
            };

            Action<string, Exception> onError = delegate (string msg, Exception ex)
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                ShowException(msg, ex);
            };

            loadingGrid.Visibility = Visibility.Visible;
            loadingTextBlock.Text = BelreLor.Properties.Resources.CreateHelpdeskMesssage_GetMessageTypes;
            ThreadStart threadStart = delegate
            {
                try
                {
                    using (var ef = new ExpressionBuilder())
                    {
                        var messageTypes = new List<Dictionary<string, object>>();

                        Expression query = AdministrationIdToFilter == Guid.Empty ? ef["Id"].IsNotNull() : ef["Administration"]["Id"].IsNull().Or(ef["Administration"]["Id"].Is(AdministrationIdToFilter));
                        query = (query as IOrderExpressionBase).OrderBy(ef["Name"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Name"]);
                        // The third view column carries the default flag. InitHelpdeskCombobox
                        // compares its text with "True" to find the default helpdesk.
                        ExpressionBuilderHelper.Add(ef.View, ef["UsedForDefaultMessages"]);
                        ef.View[0].Expression.Name = "Id";
                        ef.View[1].Expression.Name = "Name";
                        ef.View[2].Expression.Name = "UsedForDefaultMessages";
                        messageTypes = Utils.FetchBusinessObjects(SiteCollectionUrl, "Helpdesk", query).ToList();

                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished_step2, messageTypes);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.ErrorLoadingMessagetypes, ex);
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMesssage", BelreLor.Properties.Resources.ErrorLoadingMessagetypes, ex);
                }
            };
            initHelpdeskThread = new Thread(threadStart);
            initHelpdeskThread.Start();
        }

        /// <summary>
        /// Chooses the preselected helpdesk. An id saved by an earlier selection wins. Without a
        /// saved id, the helpdesk flagged UsedForDefaultMessages is used. Otherwise nothing is
        /// selected.
        /// </summary>
        private void InitHelpdeskCombobox(List<Dictionary<string, object>> helpdesks)
        {
            ManageCommonSettings manageCommonSettings = new ManageCommonSettings();
            // This is the value helpdeskComboBox_SelectionChanged writes whenever the selection
            // changes, so the last helpdesk used is remembered between sessions.
            var savedHelpdeskId = manageCommonSettings.GetSettingValue("SelectedHelpdeskId");

            // FirstOrDefault picks the first flagged helpdesk in name order, so if several are
            // flagged the alphabetically first one wins.
            var foundDefaultHelpdesk = helpdesks.FirstOrDefault(hd => hd["UsedForDefaultMessages"].ToString().Equals("True"));

            Dictionary<Guid, string> items = new Dictionary<Guid, string>();
            foreach (Dictionary<string, object> helpdesk in helpdesks)
            {
                items.Add(new Guid(helpdesk["Id"].ToString()), helpdesk["Name"].ToString());
            }

            helpdeskComboBox.ItemsSource = items;
            helpdeskComboBox.DisplayMemberPath = "Value";

            if (foundDefaultHelpdesk != null && string.IsNullOrEmpty(savedHelpdeskId))
            {
                var foundHelpdeskGuid = new Guid(foundDefaultHelpdesk["Id"].ToString());
                var valueFromdictionary = items.FirstOrDefault(i => i.Key == foundHelpdeskGuid);
                helpdeskComboBox.SelectedItem = valueFromdictionary;
            }
            else if (!string.IsNullOrEmpty(savedHelpdeskId))
            {
                // The saved text must parse as a Guid, or the constructor throws. If the saved id
                // is not among the loaded helpdesks, FirstOrDefault returns a default pair whose
                // key is Guid.Empty.
                var savedHelpdeskGuid = new Guid(savedHelpdeskId);
                var valueFromdictionary = items.FirstOrDefault(i => i.Key == savedHelpdeskGuid);
                helpdeskComboBox.SelectedItem = valueFromdictionary;
            }
        }

        /// <summary>
        /// Finds the logged-in user's employee record and uses it as the receiver. It also fills
        /// the employee and department combo boxes, then starts InitSender on the UI thread. If no
        /// employee is found or a step fails, it shows an error and closes the hosting window.
        /// </summary>
        private void InitReceiver()
        {
            // Selects the found employee and its department in the combo boxes without triggering
            // their user-driven handlers, stores the employee as receiver, and moves on to the
            // sender step.
            Action<Dictionary<string, object>, string> onFinished_step3 = delegate (Dictionary<string, object> empl, string personObjectName)
            {
                if (empl != null)
                {
                    // Both flags are raised before the assignments below. Otherwise the department
                    // handler would reload the employee list and the employee handler would
                    // re-sync the department.
                    departmentChangedByCode = true;
                    employeeChangedByCode = true;
                    employeesContentComboBox.SelectedValue = empl["Id"];
                    if (empl["Department"] == null)
                        departmentsComboBox.SelectedValue = Guid.Empty;
                    else
                        departmentsComboBox.SelectedValue = empl["Department"];

                    receiver = empl;
                }
                // InitSender runs even when empl is null.
                InitSender();
            };

            Action<List<Dictionary<string, object>>> showEmployees = delegate (List<Dictionary<string, object>> employees)
            {
                employeesContentComboBox.ItemsSource = employees;
            };

            Action<List<Dictionary<string, object>>> showDepartments = delegate (List<Dictionary<string, object>> departments)
            {
                departmentsComboBox.ItemsSource = departments;
            };

            // A failure to determine the receiver ends the whole dialog: after showing the error,
            // the hosting window is closed.
            Action<string, Exception> onError = delegate (string msg, Exception ex)
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                ShowException(msg, ex);
                System.Windows.Window.GetWindow(this).Close();
            };

            try
            {
                // The credentials window is handed to DetermineCurrentWccUser.
                CredentialsWindow credentialsWindow = new CredentialsWindow();

                loadingTextBlock.Text = BelreLor.Properties.Resources.CreateHelpdeskMesssage_Receiver;
                ThreadStart threadStart = delegate
                {
                    Dictionary<string, object> currentUser = null;
                    try
                    {
                        Dictionary<string, object> foundEmployee = null;
                        try
                        {

                            // The current user is looked up against the portal saved under the
                            // "RecentPortal" setting.
                            var setting = new ManageCommonSettings().GetSettingValue("RecentPortal");
                            currentUser = Utils.DetermineCurrentWccUser(setting, credentialsWindow);
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Each lookup step wraps its failure in an ApplicationException with
                            // its own resource text. The outer catch then shows and logs it as a
                            // receiver error. ThreadAbortException is rethrown unchanged, so an
                            // abort stays silent.
                            throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_DetermineCurrentWccUser, ex.Message));
                        }


                        // Only a user whose record type is "Person" can be mapped to an employee.
                        // For other types, or when no user is found, foundEmployee stays null and
                        // the no-employee error path below is taken.
                        if (currentUser != null && currentUser["Type"].ToString() == "Person")
                        {
                            //Retrieve current employee
                            try
                            {
                                using (var ef = new ExpressionBuilder())
                                {
                                    // ophalen employee met administration met een default property en currentuser = person id.                                

                                    using (var ef2 = new ExpressionBuilder())
                                    {
                                        // Matches employees whose Person is the current user,
                                        // optionally restricted to employees linked to the
                                        // filtered administration through the Administrations
                                        // collection.
                                        Expression query = ef["Person"]["Id"].Is(new Guid(currentUser["Id"].ToString()));

                                        ef.Transience = Transience.Transient;

                                        if (AdministrationIdToFilter != Guid.Empty)
                                            query = (query as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                        ExpressionBuilderHelper.Add(ef.View, ef["Organization"]["Id"]);
                                        ExpressionBuilderHelper.Add(ef.View, ef["Department"]["Id"]);

                                        ef.View[0].Expression.Name = "Id";
                                        ef.View[1].Expression.Name = "Organization";
                                        ef.View[2].Expression.Name = "Department";


                                        // A person can have several employee records. The first
                                        // query asks for the one marked IsDefault; if it returns
                                        // null or an empty record, the query is repeated without
                                        // that condition.
                                        var query2 = (query as ILogicalExpressionBase).
                                                      And(ef["IsDefault"].Is(true));
                                        foundEmployee = Utils.FetchBusinessObject(SiteCollectionUrl, "Employee", query2);

                                        if (foundEmployee == null || foundEmployee.Count == 0)
                                            foundEmployee = Utils.FetchBusinessObject(SiteCollectionUrl, "Employee", query);
                                    }
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_LoadEmployeeError, ex.Message));
                            }

                            // The combo boxes are filled here, before onFinished_step3 selects the
                            // employee in them.
                            if (foundEmployee != null)
                            {
                                // With no department, the full employee list of the organization
                                // is shown and cached in allEmployees. With a department, only
                                // that department's employees are shown.
                                if (foundEmployee["Department"] == null)
                                {
                                    if (allEmployees == null)
                                    {
                                        try
                                        {
                                            // "Organization" and "Department" come back as Guid
                                            // strings, so they are converted with new Guid.
                                            allEmployees = FetchAllEmployees(new Guid(foundEmployee["Organization"] as string));
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            throw;
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_LoadAllEmployeesError, foundEmployee["Organization"] as string, ex.Message));
                                        }
                                    }

                                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showEmployees, allEmployees);
                                }
                                else
                                {
                                    try
                                    {
                                        // FetchDepartmentEmployees filters the cache if
                                        // allEmployees is already loaded, and queries the server
                                        // otherwise.
                                        List<Dictionary<string, object>> departmentEmployees = FetchDepartmentEmployees(new Guid(foundEmployee["Department"] as string));
                                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showEmployees, departmentEmployees);
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_LoadAllDepartmentEmployeesError, foundEmployee["Department"] as string, ex.Message));
                                    }
                                }

                                // The department list is built only on the first call; later calls
                                // reuse allDepartments, "none" entry included.
                                if (allDepartments == null)
                                {
                                    try
                                    {
                                        using (var ef = new ExpressionBuilder())
                                        {
                                            using (var ef2 = new ExpressionBuilder())
                                            {
                                                // Departments of the receiver's organization,
                                                // optionally limited to the filtered administration,
                                                // sorted by ObjectName.
                                                Expression departmentsQuery = ef["Organization"]["Id"].Is(new Guid(foundEmployee["Organization"] as string));

                                                ef.Transience = Transience.Transient;

                                                if (AdministrationIdToFilter != Guid.Empty)
                                                    departmentsQuery = (departmentsQuery as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                                                departmentsQuery = (departmentsQuery as IOrderExpressionBase).OrderBy(ef["ObjectName"]);

                                                ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                                ExpressionBuilderHelper.Add(ef.View, ef["ObjectName"]);
                                                ef.View[0].Expression.Name = "Id";
                                                ef.View[1].Expression.Name = "ObjectName";

                                                allDepartments = Utils.FetchBusinessObjects(SiteCollectionUrl, "Department", departmentsQuery).ToList();
                                            }
                                        }
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_LoadAllDepartmentsError, foundEmployee["Organization"] as string, ex.Message));
                                    }

                                    try
                                    {
                                        // The department's ObjectName may carry a prefix that ends
                                        // in ";#". Everything up to and including the first ";#"
                                        // is dropped; for example, "5;#Support" becomes "Support".
                                        // A name without ";#" is left as it is.
                                        allDepartments.ForEach(delegate (Dictionary<string, object> dep)
                                        {
                                            string objectName = dep["ObjectName"] as string;
                                            if (objectName.IndexOf(";#") != -1)
                                                dep["ObjectName"] = objectName.Substring(objectName.IndexOf(";#") + 2);
                                        });
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ApplicationException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_DepartmentObjectNameError, ex.Message));
                                    }

                                    // A pseudo department with Guid.Empty as Id is added last.
                                    // Selecting it makes DepartmentsComboBox_SelectionChanged show
                                    // all employees of the organization, and CreateMessage treats
                                    // it as "no department".
                                    var noneDepartment = new Dictionary<string, object>();
                                    noneDepartment.Add("ObjectName", BelreLor.Properties.Resources.CreateHelpdeskMesssage_None);
                                    noneDepartment.Add("Id", Guid.Empty.ToString());
                                    allDepartments.Add(noneDepartment);
                                }

                                // showDepartments is called whether the list was just built or
                                // already cached.
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showDepartments, allDepartments);
                            }
                        }

                        if (foundEmployee != null)
                        {
                            string fullPersonName = foundEmployee != null ? currentUser["ObjectName"].ToString() : "-";
                            // The employee record goes to onFinished_step3 on the UI thread, which
                            // continues the chain with InitSender.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished_step3, foundEmployee, fullPersonName);
                        }
                        else
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.CreateHelpdeskMessage_NoEmployeeFound, null);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.ErrorLoadingReceiver, ex);
                        // Logs with the user's Id when it is known. Only the message of the
                        // exception is logged, wrapped in a new Exception.
                        Utils.LogMessage(SiteCollectionUrl, currentUser != null ? currentUser["Id"].ToString() : "UNKNOWN", "CreateHelpdeskMessage", "InitReceiver:" + BelreLor.Properties.Resources.ErrorLoadingReceiver, new Exception(ex.Message));
                    }
                };
                // The thread is kept in initReceiverThread so AbortThreads can stop it.
                initReceiverThread = new Thread(threadStart);
                initReceiverThread.Start();
            }
            catch (Exception ex)
            {
                // This catch only covers the setup on the UI thread; failures inside the worker
                // are handled by the worker's own catch blocks.
                Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMessage", "InitReceiver:" + BelreLor.Properties.Resources.ErrorLoadingReceiver, ex);
            }
        }

        /// <summary>
        /// When the user picks an employee, that employee becomes the receiver, and the department
        /// combo box is moved to the employee's department without reloading the employee list. The
        /// flag guard skips all this when the selection was made by code.
        /// </summary>
        private void EmployeesContentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedIndex != -1 && !employeeChangedByCode)
            {
                try
                {
                    // The selected item is one of the employee dictionaries from the employees
                    // combo box.
                    receiver = (sender as ComboBox).SelectedItem as Dictionary<string, object>;
                    // Throws when the employee has no department, or when the department text is
                    // not a Guid. The catch then moves the department combo box to the "none"
                    // entry (Guid.Empty).
                    Guid receiversDepartment = new Guid(receiver["Department"] as string);
                    if (!departmentsComboBox.SelectedValue.Equals(receiversDepartment))
                    {
                        departmentChangedByCode = true;
                        departmentsComboBox.SelectedValue = receiversDepartment;
                    }
                }
                catch
                {
                    // If the department selection is changed here, departmentChangedByCode is
                    // raised first, so the department handler does not reload the employee list
                    // the user just picked from.
                    if (!departmentsComboBox.SelectedValue.Equals(Guid.Empty))
                    {
                        departmentChangedByCode = true;
                        departmentsComboBox.SelectedValue = Guid.Empty;
                    }
                }
            }

            // The flag is reset on every call, so a code-driven change suppresses one selection
            // event only.
            employeeChangedByCode = false;
            EnableNextButton();
        }

        /// <summary>
        /// When the user picks a department, its employees are loaded on a worker thread and shown
        /// in the employees combo box. Picking the "none" entry shows every employee of the
        /// receiver's organization. When the change was made by code, nothing is loaded and only
        /// the flag is reset.
        /// </summary>
        private void DepartmentsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!departmentChangedByCode)
            {
                // Each department item is a dictionary whose "Id" is a Guid string; the "none"
                // entry carries Guid.Empty.ToString().
                var departmentId = new Guid((((sender as ComboBox).SelectedItem as Dictionary<string, object>)["Id"] as string));
                string departmentName = (((sender as ComboBox).SelectedItem as Dictionary<string, object>)["ObjectName"] as string);

                // An empty result shows a message naming the department and clears the employee
                // list. Otherwise the employees are sorted by name on the client. The overlay is
                // hidden in both cases.
                Action<List<Dictionary<string, object>>> showEmployees = delegate (List<Dictionary<string, object>> employees)
                {
                    if (employees.Count == 0)
                    {
                        ShowException(string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_DepartmetnNoEmployee, departmentName), null);
                        employeesContentComboBox.ItemsSource = null;
                    }

                    else
                        employeesContentComboBox.ItemsSource = employees.OrderBy(empl => empl["ObjectName"]);

                    loadingGrid.Visibility = Visibility.Collapsed;
                };

                Action<string, Exception> onError = delegate (string msg, Exception ex)
                {
                    loadingGrid.Visibility = Visibility.Collapsed;
                    ShowException(msg, ex);
                };

                // Only the loading text and overlay are set up here. The department and receiver
                // are read inside the worker.
                CredentialsWindow credentialsWindow = new CredentialsWindow();
                loadingTextBlock.Text = string.Format(BelreLor.Properties.Resources.CreateHelpdeskMesssage_DepartmentEmployees, departmentName);
                loadingGrid.Visibility = Visibility.Visible;
                ThreadStart threadStart = delegate
                {
                    try
                    {
                        // The worker waits half a second before querying.
                        Thread.Sleep(500);

                        List<Dictionary<string, object>> departmentEmployees;

                        // For the "none" department, the organization list is loaded once from the
                        // current receiver's organization and reused.
                        if (!departmentId.Equals(Guid.Empty))
                            departmentEmployees = FetchDepartmentEmployees(departmentId);
                        else
                        {
                            if (allEmployees == null)
                                allEmployees = FetchAllEmployees(new Guid(receiver["Organization"] as string));

                            departmentEmployees = allEmployees;
                        }
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showEmployees, departmentEmployees);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, ex.Message, ex);
                    }
                };

                departmentsThread = new Thread(threadStart);
                departmentsThread.Start();
            }

            // Reset on every call, so a code-driven change suppresses exactly one selection event.
            departmentChangedByCode = false;
        }

        /// <summary>
        /// Returns the employees of one department. If allEmployees is loaded, the employees are
        /// filtered from it in memory and keep the cache's name order. Otherwise the server is
        /// queried for Id, person name and department, sorted by person name and limited to the
        /// administration when one is set.
        /// </summary>
        private List<Dictionary<string, object>> FetchDepartmentEmployees(Guid departmentId)
        {
            List<Dictionary<string, object>> departmentEmployees;

            if (allEmployees != null)
            {
                // The cached "Department" values are Guid strings. They are compared with
                // departmentId.ToString(), which yields the lowercase hyphenated form, so both
                // sides must use that same text format to match.
                departmentEmployees = allEmployees.Where(e => e["Department"] != null && (e["Department"] as string).Equals(departmentId.ToString())).ToList();
            }
            else
            {
                // The second builder only supplies the inner condition for the Administrations
                // existence test.
                using (var ef = new ExpressionBuilder())
                {
                    using (var ef2 = new ExpressionBuilder())
                    {
                        Expression employeesQuery = ef["Department"]["Id"].Is(departmentId);

                        ef.Transience = Transience.Transient;

                        if (AdministrationIdToFilter != Guid.Empty)
                            employeesQuery = (employeesQuery as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                        employeesQuery = (employeesQuery as IOrderExpressionBase).OrderBy(ef["Person"]["ObjectName"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Person"]["ObjectName"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Department"]["Id"]);
                        ef.View[0].Expression.Name = "Id";
                        ef.View[1].Expression.Name = "ObjectName";
                        ef.View[2].Expression.Name = "Department";
                        departmentEmployees = Utils.FetchBusinessObjects(SiteCollectionUrl, "Employee", employeesQuery).ToList();
                    }
                }
            }

            return departmentEmployees;
        }

        /// <summary>
        /// Loads every employee of an organization with Id, person name, organization and
        /// department. The list is sorted by person name and limited to the filtered administration
        /// when one is set. The "Department" column is what FetchDepartmentEmployees later filters
        /// on.
        /// </summary>
        private List<Dictionary<string, object>> FetchAllEmployees(Guid organizationId)
        {
            List<Dictionary<string, object>> departmentEmployees = null;

            using (var ef = new ExpressionBuilder())
            {
                using (var ef2 = new ExpressionBuilder())
                {
                    Expression employeesQuery = ef["Organization"]["Id"].Is(organizationId);

                    ef.Transience = Transience.Transient;

                    if (AdministrationIdToFilter != Guid.Empty)
                        employeesQuery = (employeesQuery as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                    employeesQuery = (employeesQuery as IOrderExpressionBase).OrderBy(ef["Person"]["ObjectName"]);
                    ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                    ExpressionBuilderHelper.Add(ef.View, ef["Person"]["ObjectName"]);
                    ExpressionBuilderHelper.Add(ef.View, ef["Organization"]["Id"]);
                    ExpressionBuilderHelper.Add(ef.View, ef["Department"]["Id"]);
                    ef.View[0].Expression.Name = "Id";
                    ef.View[1].Expression.Name = "ObjectName";
                    ef.View[2].Expression.Name = "Organization";
                    ef.View[3].Expression.Name = "Department";

                    departmentEmployees = Utils.FetchBusinessObjects(SiteCollectionUrl, "Employee", employeesQuery).ToList();
                }
            }
            return departmentEmployees;
        }

        /// <summary>
        /// Works out the sender party from the mail's address and fills the sender fields and
        /// labels. The address lookup runs on a worker thread. The follow-up queries run in the
        /// completion callback on the UI thread, which also enables the page and hides the overlay.
        /// </summary>
        private void InitSender()
        {
            Action<string, Exception> onError = delegate (string msg, Exception ex)
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                ShowException(msg, ex);
            };

            // Handles the three party types the lookup can return. For an organization, its
            // employees become the contact list. For an employee, the organization that has this
            // employee is looked up. For a person, only the person label is set.
            Action<Dictionary<string, object>> onFinished_step3 = delegate (Dictionary<string, object> partyFound)
            {
                try
                {
                    // The page is enabled before the follow-up queries, so the user regains
                    // control even if one of them fails.
                    IsEnabled = true;
                    using (var wc = new WebClient(SiteCollectionUrl, true))
                    {
                        using (var ef = new ExpressionBuilder())
                        {
                            using (var ef2 = new ExpressionBuilder())
                            {

                                organizationContentLabel.Content = "-";
                                personContentLabel.Content = "-";
                                // When no party is found, both labels show "-" and no radio button
                                // is changed. The user then has to search for a sender.
                                if (partyFound != null)
                                {
                                    if (partyFound["Type"].ToString() == "Organization")
                                    {
                                        senderOrganization = partyFound;
                                        organizationContentLabel.Content = senderOrganization["Name"].ToString();

                                        // Employees of the sender organization, optionally limited
                                        // to the administration, sorted by person name.
                                        // FillSenders, called right after, replaces this
                                        // ItemsSource with its own key-value list.
                                        Expression query = ef["Organization"]["Id"].Is(new Guid(senderOrganization["Id"].ToString()));

                                        ef.Transience = Transience.Transient;

                                        if (AdministrationIdToFilter != Guid.Empty)
                                            query = (query as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                                        query = (query as IOrderExpressionBase).OrderBy(ef["Person"]["ObjectName"]);
                                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                        ExpressionBuilderHelper.Add(ef.View, ef["Person"]["ObjectName"]);
                                        ef.View[0].Expression.Name = "Id";
                                        ef.View[1].Expression.Name = "ObjectName";
                                        contactPersonComboBox.ItemsSource = Utils.FetchBusinessObjects(SiteCollectionUrl, "Employee", query);

                                        // FillSenders rebuilds the contact list and adds the
                                        // "other sender" entry.
                                        FillSenders(senderOrganization);
                                        personContentLabel.Content = "-";
                                    }
                                    else if (partyFound["Type"].ToString() == "Employee")
                                    {
                                        // The builder is needed for the inner condition of the
                                        // Employees existence test.
                                        using (var ef3 = new ExpressionBuilder())
                                        {
                                            senderEmployee = partyFound;

                                            // Finds the organization whose Employees collection
                                            // contains this employee. Its result overwrites
                                            // senderOrganization, and FillSenders repeats the same
                                            // lookup.
                                            Expression query = ef["Employees"].Exists(ef3["Id"].Is(new Guid(partyFound["Id"].ToString())));

                                            ef.Transience = Transience.Transient;

                                            if (AdministrationIdToFilter != Guid.Empty)
                                                query = (query as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                                            ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                            ExpressionBuilderHelper.Add(ef.View, ef["Name"]);
                                            ef.View[0].Expression.Name = "Id";
                                            ef.View[1].Expression.Name = "Name";
                                            senderOrganization = Utils.FetchBusinessObject(SiteCollectionUrl, "Organization", query);

                                            FillSenders(senderEmployee);

                                            organizationContentLabel.Content = senderOrganization != null ? senderOrganization["Name"] : "-";
                                            personContentLabel.Content = "-";
                                        }
                                    }
                                    else if (partyFound["Type"].ToString() == "Person")
                                    {
                                        // A person has no organization, so the organization label
                                        // is reset to "-".
                                        senderPerson = partyFound;
                                        personContentLabel.Content = partyFound["ObjectName"];
                                        organizationContentLabel.Content = "-";
                                    }

                                    // The radio buttons follow the outcome: person mode when a
                                    // person was found, organization mode otherwise.
                                    contactTypeOrganizationRadioButton.IsChecked = senderPerson == null;
                                    contactTypePersonRadioButton.IsChecked = senderPerson != null;
                                }

                                loadingGrid.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMessage", "InitSender: " + BelreLor.Properties.Resources.ErrorLoadingSender, ex);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.ErrorLoadingSender, ex);
                }
            };

            // Sets the overlay text, then resolves the address on a worker thread.
            loadingTextBlock.Text = BelreLor.Properties.Resources.CreateHelpdeskMesssage_Sender;
            ThreadStart threadStart = delegate
            {
                try
                {
                    Dictionary<string, object> foundAccount = null;

                    string senderEmail = "";
                    // For outgoing mail, the "sender" to register is the first To recipient; the
                    // loop stops at that recipient.
                    if (OutgoingMail)
                    {
                        foreach (Recipient recipient in Mailitem.Recipients)
                        {
                            if (recipient != null)
                            {
                                if (recipient.Type == (int)OlMailRecipientType.olTo)
                                {
                                    senderEmail = recipient.Address;
                                    var exchangeUser = recipient.AddressEntry.Type;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For incoming mail the sender address is used. When SenderEmailType is
                        // "EX" (an Exchange address), the primary SMTP address of the Exchange
                        // user replaces it.
                        senderEmail = Mailitem.SenderEmailAddress;
                        if (Mailitem.SenderEmailType == "EX")
                            senderEmail = Mailitem.Sender.GetExchangeUser().PrimarySmtpAddress;
                    }
                    // The address is passed through MailUtils.DetermineEmailAddressFromAccount
                    // together with the mail item before the lookup.
                    senderEmail = MailUtils.DetermineEmailAddressFromAccount(senderEmail, Mailitem);

                    // An empty address skips the lookup, so foundAccount stays null and the
                    // callback shows no sender.
                    if (!string.IsNullOrEmpty(senderEmail))
                        foundAccount = Utils.GetWccPartyBasedOnEmailAdress(senderEmail, AdministrationIdToFilter, SiteCollectionUrl, Dispatcher);

                    // The callback receives the party, or null, on the UI thread.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished_step3, foundAccount);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.ErrorLoadingSender, ex);
                }
            };
            initSenderThread = new Thread(threadStart);
            initSenderThread.Start();
        }

        /// <summary>
        /// Builds the contact-person list for an organization, or for the organization of an
        /// employee. It sorts the list by name, appends an "other sender" entry with key
        /// Guid.Empty, and tries to preselect the given employee. Failures are only logged, which
        /// leaves the combo box as it was.
        /// </summary>
        private void FillSenders(Dictionary<string, object> party)
        {
            Dictionary<string, object> org = null;
            Dictionary<string, object> employee = null;

            try
            {
                using (var wc = new WebClient(SiteCollectionUrl, true))
                {
                    // Any type other than Organization or Employee throws, and the catch below
                    // logs it.
                    if (party["Type"].ToString() == "Organization")
                        org = party;
                    else if (party["Type"].ToString() == "Employee")
                    {
                        employee = party;
                        using (var ef = new ExpressionBuilder())
                        {
                            using (var ef2 = new ExpressionBuilder())
                            {
                                using (var ef3 = new ExpressionBuilder())
                                {
                                    // Looks up the organization owning this employee and stores it
                                    // in senderOrganization too, so the sender pair stays
                                    // consistent.
                                    Expression query = ef["Employees"].Exists(ef2["Id"].Is(new Guid(party["Id"].ToString())));
                                    if (AdministrationIdToFilter != Guid.Empty)
                                        query = (query as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef3["Id"].Is(AdministrationIdToFilter)));

                                    ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                    ExpressionBuilderHelper.Add(ef.View, ef["Name"]);
                                    ef.View[0].Expression.Name = "Id";
                                    ef.View[1].Expression.Name = "Name";

                                    org = senderOrganization = Utils.FetchBusinessObject(SiteCollectionUrl, "Organization", query);
                                }
                            }
                        }
                    }
                    else
                        throw new ArgumentException(BelreLor.Properties.Resources.CreateHelpdeskMesssage_SenderInputError);

                    // The contact list shows the employees of the organization, optionally limited
                    // to the administration, with Id and person name.
                    List<Dictionary<string, object>> contactPersons = null;

                    using (var ef = new ExpressionBuilder())
                    {
                        using (var ef2 = new ExpressionBuilder())
                        {

                            // If the employee lookup above returned null, this line throws, and
                            // the catch logs it.
                            Expression query = ef["Organization"]["Id"].Is(new Guid(org["Id"].ToString()));

                            ef.Transience = Transience.Transient;

                            if (AdministrationIdToFilter != Guid.Empty)
                                query = (query as ILogicalExpressionBase).And(ef["Administrations"].Exists(ef2["Id"].Is(AdministrationIdToFilter)));

                            query = (query as IOrderExpressionBase).OrderBy(ef["Person"]["ObjectName"]);
                            ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                            ExpressionBuilderHelper.Add(ef.View, ef["Person"]["ObjectName"]);
                            ef.View[0].Expression.Name = "Id";
                            ef.View[1].Expression.Name = "ObjectName";
                            contactPersons = Utils.FetchBusinessObjects(SiteCollectionUrl, "Employee", query).ToList();
                        }
                    }

                    // Ids are turned into Guid keys. A repeated Id makes Dictionary.Add throw, and
                    // the catch logs it.
                    Guid foundSelectedEmployeeId = Guid.Empty;
                    Dictionary<Guid, string> items = new Dictionary<Guid, string>();
                    foreach (Dictionary<string, object> org_person in contactPersons)
                    {
                        var itemvalue = (string)org_person["ObjectName"];
                        var itemkey = new Guid(org_person["Id"] as string);
                        items.Add(itemkey, itemvalue);

                        if (employee != null && employee["Id"].Equals(itemkey))
                            foundSelectedEmployeeId = itemkey;
                    }

                    // The sort by name happens after the dictionary is built, and the Guid.Empty
                    // "other sender" entry is appended after sorting, so it always comes last.
                    var orderedItems = items.OrderBy(d => d.Value).ToList();
                    // Key Guid.Empty is how ContactPersonComboBox_SelectionChanged recognises the
                    // "other sender" choice.
                    orderedItems.Add(new KeyValuePair<Guid, string>(Guid.Empty, BelreLor.Properties.Resources.CreateHelpdeskMesssage_OtherSender));
                    contactPersonComboBox.ItemsSource = orderedItems;
                    contactPersonComboBox.DisplayMemberPath = "Value";
                    contactPersonComboBox.SelectedValuePath = "Key";

                    // Only an actual match changes the selection, so an organization sender leaves
                    // the list unselected.
                    if (!foundSelectedEmployeeId.Equals(Guid.Empty))
                        contactPersonComboBox.SelectedValue = foundSelectedEmployeeId;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not shown, so a failed fill leaves the combo box as it was
                // without telling the user.
                Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMessage", "FillSenders: " + BelreLor.Properties.Resources.ErrorLoadingSenderComboBox, ex);
            }
        }

        /// <summary>
        /// Assembles the message record from the page state. Sender, receiver and department come
        /// from the fields and combo boxes, dates and subject from the mail item. Throws when no
        /// sender is set. Optional keys are added only when their source has a value.
        /// </summary>
        private Dictionary<string, object> CreateMessage()
        {
            Dictionary<string, object> message = new Dictionary<string, object>();

            // In reaction mode the chosen earlier message becomes the parent, so the new message
            // hangs under that top-level message.
            if (messageListBox.SelectedItem != null)
                message.Add("Parent", (messageListBox.SelectedItem as MessageDetail).Id);

            // The sender is chosen in the order person, employee, organization. SenderRemark is
            // only written for a bare organization, where otherSender holds the typed contact
            // name.
            if (senderPerson != null)
                message.Add("Sender", senderPerson["Id"]);
            else if (senderEmployee != null)
                message.Add("Sender", senderEmployee["Id"]);
            else if (senderOrganization != null)
            {
                // An organization without a chosen employee carries the free-text contact as
                // SenderRemark; the text may be empty.
                message.Add("Sender", senderOrganization["Id"]);
                message.Add("SenderRemark", otherSender);
            }
            else
                throw new Exception(BelreLor.Properties.Resources.CreateHelpdeskMesssage_DetermineSenderError);

            // The receiver is optional here; without it, no "Receiver" key is written.
            if (receiver != null)
                message.Add("Receiver", receiver["Id"]);
            // The "none" department (Guid.Empty) and no selection both leave "Department" out. The
            // value may be a Guid, set by code, or a Guid string from the list items, so both
            // forms are handled.
            if (departmentsComboBox.SelectedValue != null && departmentsComboBox.SelectedValue.ToString() != Guid.Empty.ToString())
            {
                if (departmentsComboBox.SelectedValue is Guid)
                    message.Add("Department", (Guid)departmentsComboBox.SelectedValue);
                else
                    message.Add("Department", new Guid(departmentsComboBox.SelectedValue as string));
            }

            // Outgoing mail has no received time of its own, so the current time is used for both.
            // Incoming mail keeps the mail's own SentOn and ReceivedTime.
            if (OutgoingMail)
            {
                message.Add("Sent", DateTime.Now);
                message.Add("Received", DateTime.Now);
            }
            else
            {
                message.Add("Sent", Mailitem.SentOn);
                message.Add("Received", Mailitem.ReceivedTime);
            }

            //Add administration to the message
            if (AdministrationIdToFilter != Guid.Empty)
                message.Add("Administration", AdministrationIdToFilter);

            // The Subject comes straight from the mail item.
            message.Add("Subject", Mailitem.Subject);

            // Only the inner HTML of the body element is kept. For example, "<html><body
            // class=x>Hi</body></html>" is cut to "<body class=x>Hi</body></html>", then to
            // "Hi</body></html>" after the first ">", then to "Hi". The result goes through
            // Utils.RemoveSpanFromHTMLBody.
            if (Mailitem.HTMLBody.Contains("<body"))
            {
                string bodyContent = Mailitem.HTMLBody.Substring(Mailitem.HTMLBody.IndexOf("<body"));
                bodyContent = bodyContent.Substring(bodyContent.IndexOf(">") + 1);
                bodyContent = bodyContent.Remove((bodyContent.IndexOf("</body>")));
                message.Add("Body", Utils.RemoveSpanFromHTMLBody(bodyContent));
            }
            else
                message.Add("Body", Mailitem.HTMLBody);

            // The message type is stored by its Guid key from the KeyValuePair item.
            if (messageTypeComboBox.SelectedItem != null)
                message.Add("MessageType", ((KeyValuePair<Guid, string>)messageTypeComboBox.SelectedItem).Key);

            // The helpdesk comes from the helpdesk combo box, or from the selected earlier message
            // in reaction mode.
            if (SelectedHelpdeskId != null)
                message.Add("Helpdesk", (Guid)SelectedHelpdeskId);

            // Only internal reactions get a MessageKind. New contacts and normal reactions leave
            // it out.
            if (internalReactionRadioButton.IsChecked == true)
                message.Add("MessageKind", "Internal");

            // A definitive date is only set for new contacts with the checkbox ticked. For
            // reactions, NextButton_Click instead asks the save page to make the main message
            // definitive.
            if (newContactRadioButton.IsChecked == true)
            {
                if (makeDefinitiveCheckBox.IsChecked == true)
                    message.Add("DefinitiveDate", DateTime.Now);
            }

            return message;
        }

        /// <summary>
        /// Shows or hides the save-as block and sets Next. Both need a message type and an employee
        /// selected. In person mode a person sender is needed. In organization mode an employee, or
        /// an organization plus non-empty free text, is needed. Reaction mode also needs a message
        /// picked from the list.
        /// </summary>
        private void EnableNextButton()
        {
            if (nextButton != null)
            {
                bool saveAsIsVisible = false;
                // SelectedIndex -1 means nothing is selected, so no sender choice can make Next
                // available without these two.
                if (messageTypeComboBox.SelectedIndex != -1 && employeesContentComboBox.SelectedIndex != -1)
                {
                    if (contactTypePersonRadioButton.IsChecked != null && contactTypePersonRadioButton.IsChecked == true && senderPerson != null)
                        saveAsIsVisible = true;
                    if (contactTypeOrganizationRadioButton.IsChecked != null && contactTypeOrganizationRadioButton.IsChecked == true)
                    {
                        if (senderEmployee != null)
                            saveAsIsVisible = true;
                        else if (senderOrganization != null && !String.IsNullOrEmpty(otherSender))
                            saveAsIsVisible = true;
                    }
                }
                // The save-as block follows the sender check alone. The list selection below only
                // affects the Next button.
                SetSaveAsBlockVisibility(saveAsIsVisible);

                // In reaction mode the block can be visible while Next stays disabled until a
                // message is picked.
                if (newContactRadioButton.IsChecked == false && messageListBox.SelectedItem == null)
                    saveAsIsVisible = false;

                nextButton.IsEnabled = saveAsIsVisible;
            }
        }

        /// <summary>
        /// Shows or hides the save-as area. The message list and filter controls only follow the
        /// requested visibility in reaction mode. In new-contact mode they are collapsed either
        /// way. The null checks skip calls that arrive before these controls are assigned.
        /// </summary>
        private void SetSaveAsBlockVisibility(Boolean visible)
        {
            Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (saveAsBorder != null)
            {
                saveAsBorder.Visibility = visibility;
                saveAsLabel.Visibility = visibility;
                messageKindLabel.Visibility = visibility;
                messageKindStackPanel.Visibility = visibility;

                if (messageListBox != null)
                {
                    // The list and its "no messages" label share one visibility.
                    // RetrieveOpenMessages later hides the label again when messages are found.
                    if (newContactRadioButton != null && newContactRadioButton.IsChecked == false)
                        messageListBox.Visibility = noMessagesFoundLabel.Visibility = visibility;
                    else
                        messageListBox.Visibility = noMessagesFoundLabel.Visibility = Visibility.Collapsed;
                }

                if (filterOptionsGrid != null)
                {
                    if (newContactRadioButton != null && newContactRadioButton.IsChecked == false)
                    {
                        filterOptionsLabel.Visibility = visibility;
                        filterOptionsGrid.Visibility = visibility;
                    }
                    else
                    {
                        filterOptionsLabel.Visibility = Visibility.Collapsed;
                        filterOptionsGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal error dialog. A null exception uses the message-only constructor.
        /// </summary>
        private void ShowException(string msg, Exception exception)
        {
            ExceptionWindow exceptionWindow;
            if (exception != null)
                exceptionWindow = new ExceptionWindow(msg, exception);
            else
                exceptionWindow = new ExceptionWindow(msg);
            exceptionWindow.ShowDialog();

        }

        /// <summary>
        /// Restores the date range from the day-offset settings. For example, a backward value of
        /// "30" sets the start to 30 days before today. With no backward setting, the start
        /// defaults to one year back. With no forward setting, the end date is left empty.
        /// </summary>
        private void InitDateFilters()
        {
            var startDateValueByUser = manageCommonSettings.GetSettingValue(numberOfDaysBackwardSetting);
            var endDateValueByUser = manageCommonSettings.GetSettingValue(numberOfDaysForwardSetting);
            if (!string.IsNullOrEmpty(startDateValueByUser))
            {
                // Convert.ToInt32 throws on a non-numeric setting, and that exception reaches
                // InitGui.
                var numberOfDaysAlreadyCalculated = Convert.ToInt32(startDateValueByUser);
                startDatePicker.SelectedDate = DateTime.Today.AddDays(numberOfDaysAlreadyCalculated * -1);
            }
            else
                startDatePicker.SelectedDate = DateTime.Today.AddYears(-1);

            // A forward value of "7" sets the end date to 7 days after today; negative numbers
            // move it into the past.
            if (!string.IsNullOrEmpty(endDateValueByUser))
            {
                var numberOfDaysAlreadyCalculated = Convert.ToInt32(endDateValueByUser);
                endDatePicker.SelectedDate = DateTime.Today.AddDays(numberOfDaysAlreadyCalculated);
            }
        }

        /// <summary>
        /// Stores the range as day offsets from today, the inverse of InitDateFilters. An empty
        /// picker stores an empty string, which restores as "no end date" or as the one-year
        /// default start.
        /// </summary>
        private void SaveDateFilters()
        {
            if (!startDatePicker.SelectedDate.HasValue)
                manageCommonSettings.UpdateSettingValue(numberOfDaysBackwardSetting, "", true);
            else
            {
                // A start picked 30 days ago stores 30. A start after today gives a negative
                // number, which InitDateFilters turns back into the same future offset.
                var numberOfDaysAlreadyCalculated = (DateTime.Today - startDatePicker.SelectedDate.Value).Days;
                manageCommonSettings.UpdateSettingValue(numberOfDaysBackwardSetting, numberOfDaysAlreadyCalculated.ToString(), true);
            }
            if (!endDatePicker.SelectedDate.HasValue)
                manageCommonSettings.UpdateSettingValue(numberOfDaysForwardSetting, "", true);
            else
            {
                // An end 7 days ahead stores 7. Days counts whole days only, and pickers hold
                // dates without a time, so the difference is exact.
                var numberOfDaysAlreadyCalculated = (endDatePicker.SelectedDate.Value - DateTime.Today).Days;
                manageCommonSettings.UpdateSettingValue(numberOfDaysForwardSetting, numberOfDaysAlreadyCalculated.ToString(), true);
            }
        }

        #region event handlers

        /// <summary>
        /// Takes the party chosen on the SearchParty page and makes it the only sender. An
        /// organization resets the person and employee and refills the contact list. A person
        /// resets the others and clears the list. In reaction mode the message list is refreshed
        /// for the new party.
        /// </summary>
        private void SearchParty_Return(object sender, System.Windows.Navigation.ReturnEventArgs<object> e)
        {
            if (e.Result != null)
            {
                Dictionary<string, object> selectedAccount = e.Result as Dictionary<string, object>;

                if (selectedAccount != null)
                {
                    // The returned "Type" decides which sender field is set. The other two are
                    // cleared so CreateMessage and GetPartyIdToFilter see only one sender.
                    if (selectedAccount["Type"].ToString() == "Organization")
                    {
                        senderOrganization = selectedAccount;
                        senderEmployee = null;
                        senderPerson = null;
                        otherSender = "";
                        organizationContentLabel.Content = senderOrganization["Name"];
                        personContentLabel.Content = "-";
                        otherContactPersonLabel.Visibility = Visibility.Hidden;
                        otherContactPersonTextBox.Visibility = Visibility.Hidden;
                        FillSenders(senderOrganization);
                    }
                    else if (selectedAccount["Type"].ToString() == "Person")
                    {
                        senderPerson = selectedAccount;
                        senderOrganization = null;
                        senderEmployee = null;
                        otherSender = "";
                        // A person without ObjectName is shown as "Surname, Initials", for example
                        // "Jansen, P.".
                        personContentLabel.Content = senderPerson["ObjectName"] != null ? senderPerson["ObjectName"].ToString() : senderPerson["Surname"].ToString() + ", " + senderPerson["Initials"].ToString();
                        organizationContentLabel.Content = "-";
                        // A person has no contact persons, so the list is emptied.
                        contactPersonComboBox.ItemsSource = null;
                    }
                }

                // Only in reaction mode do earlier messages need to be listed for the new sender.
                if (newContactRadioButton.IsChecked == false) //I.e. selection for reaction
                {
                    PartyIdToFilter = GetPartyIdToFilter();
                    if (PartyIdToFilter != Guid.Empty)
                        RetrieveOpenMessages();
                }
            }

            EnableNextButton();
        }

        /// <summary>
        /// Builds the message and moves on to the next page. Mail with file attachments goes to
        /// SaveMailAttachments, all other mail to SaveMessage. For a reaction or internal reaction,
        /// the chosen earlier message is passed as MainMessage, to be made definitive. The date
        /// range and checkbox state are saved afterwards.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // CreateMessage throws when no sender is set; the exception leaves this handler before
            // any navigation or setting is saved.
            var message = CreateMessage();

            // Both branches hand the same set of values to the next page: message, mail item, site
            // url and administration filter.
            if (MailUtils.HasFileAttachment(Mailitem))
            {
                var saveAttachments = new SaveMailAttachments();
                saveAttachments.SiteCollectionUrl = SiteCollectionUrl;
                saveAttachments.Mailitem = Mailitem;
                saveAttachments.Message = message;
                saveAttachments.AdministrationIdToFilter = AdministrationIdToFilter;
                if (reactionRadioButton.IsChecked == true || internalReactionRadioButton.IsChecked == true)
                {
                    saveAttachments.MainMessage = SelectedMessage;
                    saveAttachments.MakeMainMessageDefinitive = true;
                }
                this.NavigationService.Navigate(saveAttachments);
            }
            else
            {
                var saveMessage = new SaveMessage();
                saveMessage.AdministrationIdToFilter = AdministrationIdToFilter;
                saveMessage.SiteCollectionUrl = SiteCollectionUrl;
                saveMessage.Message = message;
                saveMessage.Mailitem = Mailitem;
                if (reactionRadioButton.IsChecked == true || internalReactionRadioButton.IsChecked == true)
                {
                    saveMessage.MainMessage = SelectedMessage;
                    saveMessage.MakeMainMessageDefinitive = true;
                }
                this.NavigationService.Navigate(saveMessage);
            }
            // Settings are written after navigation has been requested, so the next page is
            // reached even if saving them fails.
            SaveDateFilters();
            manageCommonSettings.UpdateSettingValue("SaveMessagesDefinitiveByDefault", makeDefinitiveCheckBox.IsChecked.ToString(), true);
        }

        /// <summary>
        /// Each keystroke updates the free-text contact, then rechecks Next, which in organization
        /// mode without an employee needs this text to be non-empty.
        /// </summary>
        private void OtherContactPersonTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            otherSender = otherContactPersonTextBox.Text;
            EnableNextButton();
        }

        /// <summary>
        /// Handles a pick in the contact-person list. The Guid.Empty entry switches to a typed
        /// contact name. Any other entry loads that employee and its organization as the sender
        /// pair. Afterwards the message list is refreshed for the party and Next is rechecked.
        /// </summary>
        private void ContactPersonComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem != null)
            {
                // The "other sender" entry clears the employee, so CreateMessage falls back to the
                // organization plus SenderRemark.
                if (((KeyValuePair<Guid, string>)(sender as ComboBox).SelectedItem).Key == Guid.Empty)
                {
                    senderEmployee = null;
                    otherContactPersonLabel.Visibility = Visibility.Visible;
                    otherContactPersonTextBox.Visibility = Visibility.Visible;
                }
                else
                {
                    // The employee is reloaded by Id with its person name, and its Id becomes the
                    // party filter for earlier messages.
                    var employeeId = ((KeyValuePair<Guid, string>)(sender as ComboBox).SelectedItem).Key;
                    try
                    {
                        using (var ef = new ExpressionBuilder())
                        {
                            var query = ef["Id"].Is(employeeId);

                            ef.Transience = Transience.Transient;
                            ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                            ExpressionBuilderHelper.Add(ef.View, ef["Person"]["ObjectName"]);
                            ef.View[0].Expression.Name = "Id";
                            ef.View[1].Expression.Name = "ObjectName";
                            senderEmployee = Utils.FetchBusinessObject(SiteCollectionUrl, "Employee", query);

                            // This line throws when the employee lookup returns null; the catch
                            // below logs the failure.
                            PartyIdToFilter = Guid.Parse((string)senderEmployee["Id"]);
                        }

                        using (var ef = new ExpressionBuilder())
                        {
                            using (var ef2 = new ExpressionBuilder())
                            {

                                // The organization whose Employees collection contains this
                                // employee replaces senderOrganization. Unlike FillSenders, this
                                // query has no administration condition.
                                var query = ef["Employees"].Exists(ef2["Id"].Is(new Guid(senderEmployee["Id"] as string)));

                                ef.Transience = Transience.Transient;
                                ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                                ExpressionBuilderHelper.Add(ef.View, ef["Name"]);
                                ef.View[0].Expression.Name = "Id";
                                ef.View[1].Expression.Name = "Name";

                                senderOrganization = Utils.FetchBusinessObject(SiteCollectionUrl, "Organization", query);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMessage", "ContactPersonComboBox_SelectionChanged: " + BelreLor.Properties.Resources.ErrorLoadingSender, ex);
                    }

                    // Choosing a named contact clears the typed text and hides its box, so an old
                    // remark cannot end up on the message.
                    otherSender = "";
                    otherContactPersonLabel.Visibility = Visibility.Hidden;
                    otherContactPersonTextBox.Visibility = Visibility.Hidden;
                }

                // PartyIdToFilter may still hold a value from an earlier call; a Guid.Empty value
                // skips the refresh.
                if (PartyIdToFilter != Guid.Empty)
                    RetrieveOpenMessages();

                EnableNextButton();
            }
        }

        /// <summary>
        /// Opens the party search page. A search opened from "searchOrganizationButton" searches in
        /// organization mode; any other button opens person mode. The result comes back through
        /// SearchParty_Return on this same kept-alive page.
        /// </summary>
        private void SearchPartyButton_Click(object sender, RoutedEventArgs e)
        {
            // The Boolean passed to SearchParty is true only for the organization button.
            SearchParty searchParty = new SearchParty((sender as Button).Name == "searchOrganizationButton");

            searchParty.SiteCollectionUrl = SiteCollectionUrl;
            searchParty.AdministrationIdToFilter = AdministrationIdToFilter;

            searchParty.Return += SearchParty_Return;
            this.NavigationService.Navigate(searchParty);
        }

        /// <summary>
        /// Reacts to a radio button being checked. It recomputes the party filter and hides the
        /// save-as block when no party is known. Otherwise it switches the page between reaction
        /// mode (earlier messages, their helpdesk shown read-only) and new-contact mode (no list).
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks inside GetPartyIdToFilter allow this to run before every radio
            // button is assigned.
            PartyIdToFilter = GetPartyIdToFilter();

            // Without a party there is nothing to list or save, so only the save-as block is
            // hidden and the rest is left as it is.
            if (PartyIdToFilter == Guid.Empty)
            {
                SetSaveAsBlockVisibility(false);
                return;
            }
            else
                SetSaveAsBlockVisibility(true);

            //list of previous messages
            if (newContactRadioButton != null && newContactRadioButton.IsChecked == false)
            {
                // In reaction mode the helpdesk comes from the selected message, so the combo box
                // and its marker are hidden. The read-only label is shown only if a message
                // already set it.
                if (helpdeskContentLabel.Content != null)
                {
                    helpdeskLabel.Visibility = helpdeskContentLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    helpdeskLabel.Visibility = helpdeskContentLabel.Visibility = Visibility.Collapsed;
                }
                // Next is turned off because a message has to be picked from the freshly loaded
                // list first.
                helpdeskComboBox.Visibility = helpdeskRequired.Visibility = Visibility.Collapsed;
                RetrieveOpenMessages();
                nextButton.IsEnabled = false;
                filterOptionsLabel.Visibility = Visibility.Visible;
                filterOptionsGrid.Visibility = Visibility.Visible;
            }
            else if (messageListBox != null)
            {
                // In new-contact mode the helpdesk rows and the filter are hidden.
                helpdeskLabel.Visibility = helpdeskContentLabel.Visibility = helpdeskComboBox.Visibility = helpdeskRequired.Visibility = Visibility.Collapsed;
                EnableNextButton();
                filterOptionsLabel.Visibility = Visibility.Hidden;
                filterOptionsGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A new message type rechecks Next, refreshes the reaction list when the page is in
        /// reaction mode and a party is known, and colours the required marker green.
        /// </summary>
        private void messageTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableNextButton();
            if (newContactRadioButton.IsChecked == false)
            {
                PartyIdToFilter = GetPartyIdToFilter();
                if (PartyIdToFilter != Guid.Empty)
                    RetrieveOpenMessages();
            }
            // "#00CC00" is converted to a solid green brush.
            messageTypeRequired.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00CC00");
        }

        /// <summary>
        /// Stores the picked helpdesk as the message's helpdesk and remembers it in the
        /// "SelectedHelpdeskId" setting. InitHelpdeskCombobox prefers that setting the next time
        /// the page opens. The setting is only written when the stored value differs.
        /// </summary>
        private void helpdeskComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var helpdesk = ((KeyValuePair<Guid, String>)(sender as ComboBox).SelectedItem);
            ManageCommonSettings manageCommonSettings = new ManageCommonSettings();
            var currentHelpdeskId = manageCommonSettings.GetSettingValue("SelectedHelpdeskId");
            // Both sides are Guid text in the same "D" format, so an unchanged selection skips the
            // write.
            if (currentHelpdeskId != helpdesk.Key.ToString())
            {
                manageCommonSettings.UpdateSettingValue("SelectedHelpdeskId", helpdesk.Key.ToString(), true);
            }
            EnableNextButton();
            helpdeskRequired.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00CC00");
            // SelectedHelpdeskId is set last; CreateMessage reads it when the message is built.
            SelectedHelpdeskId = helpdesk.Key;
        }

        /// <summary>
        /// ScaleWindow's result decides whether the vertical scroll bar is shown.
        /// </summary>
        private void CreateHelpdeskMesssage_Loaded(object sender, RoutedEventArgs e)
        {
            mainScrollViewer.VerticalScrollBarVisibility = WccWindow.ScaleWindow(this) ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Rescales the page whenever its size changes. After a resize done by ScaleWindow, the
        /// flag makes the next SizeChanged event only clear the flag. Without it, each rescale
        /// would raise another SizeChanged and rescale again.
        /// </summary>
        private void CreateHelpdeskMessage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!resizedByScaleWindow)
            {
                if (WccWindow.ScaleWindow(this))
                {
                    mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    // The flag makes the SizeChanged raised by this scaling skip the next
                    // ScaleWindow call.
                    resizedByScaleWindow = true; //prevent loop
                }
                else
                    mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
                resizedByScaleWindow = false;
        }

        #endregion event handlers

        /// <summary>
        /// Loads the top-level messages of the current party within the date range and shows them
        /// newest first. The query runs on a new worker thread each call and is not cancelled by
        /// later calls. The results are shown through onFinished on the UI thread, even when the
        /// query fails.
        /// </summary>
        public void RetrieveOpenMessages()
        {
            Dictionary<string, object>[] openMessages = null;

            // A null or empty result shows the "no messages" text naming the selected type. That
            // text is only given the list's current visibility, so it stays hidden in new-contact
            // mode. The list is replaced either way.
            Action<Dictionary<string, object>[]> onFinished = delegate (Dictionary<string, object>[] foundMessages)
            {
                var messageDetails = new List<MessageDetail>();
                if (foundMessages != null && foundMessages.Count() > 0)
                {
                    foreach (var message in foundMessages)
                    {
                        messageDetails.Add(ConstructMessageDetail(message));
                    }
                    noMessagesFoundLabel.Visibility = Visibility.Collapsed;
                }
                else if (messageTypeComboBox.SelectedItem != null)
                {
                    var selectedMessageType = ((KeyValuePair<Guid, string>)messageTypeComboBox.SelectedItem).Value;
                    noMessagesFoundLabel.Content = string.Format("Er zijn geen contacten gevonden van het type '{0}'. Kies een ander contacttype.", selectedMessageType);
                    // When no message type is selected, the label keeps its previous text and
                    // visibility.
                    noMessagesFoundLabel.Visibility = messageListBox.Visibility;
                }

                // Sorted by Sent again on the client, newest first.
                messageListBox.ItemsSource = messageDetails.OrderByDescending(messageDetail => messageDetail.Sent);
                loadingGrid.Visibility = Visibility.Hidden;
            };

            // The UI values are copied here on the UI thread, because the worker thread may not
            // read WPF controls.
            var keyword = keywordTextBox.Text.Trim();
            var startDate = startDatePicker.SelectedDate;
            var endDate = endDatePicker.SelectedDate;
            // The end date is moved to 23:59:59 of that day, so messages sent during the last day
            // are included: an end of 12 March becomes 12 March 23:59:59.
            if (endDate.HasValue)
                endDate = new DateTime(endDate.Value.Year, endDate.Value.Month, endDate.Value.Day, 23, 59, 59);

            loadingGrid.Visibility = Visibility.Visible;
            loadingTextBlock.Text = BelreLor.Properties.Resources.SearchParty_progressLabel;
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    using (var ef = new ExpressionBuilder())
                    {
                        // Only messages with a subject and no parent are listed, sent after the
                        // start date and no later than the end date. Reactions therefore always
                        // attach to a top-level message.
                        Expression query = ef["Subject"].IsNotNull().And(ef["Parent"].IsNull()).
                            And(ef["Sent"].GreaterThan(startDate)).And(ef["Sent"].LessThanOrEqual(endDate));


                        if (AdministrationIdToFilter != Guid.Empty)
                            query = (query as ILogicalExpressionBase).And(ef["Administration"]["Id"].Is(AdministrationIdToFilter));
                        // With a known party, only messages whose sender is that party are kept.
                        if (PartyIdToFilter != Guid.Empty)
                            query = ef["Sender"]["Id"].Is(PartyIdToFilter).And(query);

                        // A non-empty keyword adds a match on subject or body containing the
                        // keyword, using "%" wildcards on both sides.
                        if (keyword != "")
                            query = ef["Subject"].Like("%" + keyword + "%").Or(ef["Body"].Like("%" + keyword + "%")).And(query);

                        // The server sorts by Sent descending.
                        query = (query as IOrderExpressionBase).OrderBy(ef["Sent"], OrderDirection.Descending);

                        // The seven view columns are renamed by position, and
                        // ConstructMessageDetail reads them by these names.
                        ef.Transience = Transience.Transient;
                        ExpressionBuilderHelper.Add(ef.View, ef["Id"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Sent"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Number"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Subject"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["PlannedDate"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Helpdesk"]["Id"]);
                        ExpressionBuilderHelper.Add(ef.View, ef["Helpdesk"]["Name"]);

                        ef.View[0].Expression.Name = "Id";
                        ef.View[1].Expression.Name = "Sent";
                        ef.View[2].Expression.Name = "Number";
                        ef.View[3].Expression.Name = "Subject";
                        ef.View[4].Expression.Name = "PlannedDate";
                        ef.View[5].Expression.Name = "HelpdeskId";
                        ef.View[6].Expression.Name = "HelpdeskName";

                        openMessages = Utils.FetchBusinessObjects(SiteCollectionUrl, "Message", query);
                    }
                }
                catch (Exception ex)
                {
                    // On failure, openMessages stays null, so the callback shows an empty list.
                    Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "CreateHelpdeskMessage", "RetrieveOpenMessages: " + "Error retrieving open messages", ex);
                }

                // onFinished runs on the UI thread after both success and failure.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, openMessages);
            });
            thread.Start();
        }

        /// <summary>
        /// A pick in the message list takes over that message's helpdesk for the new message and
        /// stores the message as SelectedMessage. Clearing the selection clears the helpdesk.
        /// </summary>
        private void MessageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (messageListBox.SelectedItem == null)
            {
                helpdeskContentLabel.Content = "";
                SelectedHelpdeskId = null;
            }
            else
            {
                EnableNextButton();
                SelectedMessage = messageListBox.SelectedItem as MessageDetail;
                helpdeskContentLabel.Content = SelectedMessage.HelpdeskName;
                SelectedHelpdeskId = SelectedMessage.HelpdeskId;
            }
        }

        /// <summary>
        /// Returns the Id of the party to filter earlier messages by. In person mode this is the
        /// person. In organization mode it is the employee, or else the organization. Without a
        /// matching sender, or before the radio buttons exist, it returns Guid.Empty.
        /// </summary>
        private Guid GetPartyIdToFilter()
        {
            Guid filterId = Guid.Empty;
            // Person mode without a person gives Guid.Empty, even when an organization sender is
            // set.
            if (contactTypePersonRadioButton != null && contactTypePersonRadioButton.IsChecked == true)
            {
                if (senderPerson != null)
                    filterId = new Guid(senderPerson["Id"].ToString());
            }
            else if (contactTypeOrganizationRadioButton != null)
            {
                if (contactTypeOrganizationRadioButton.IsChecked == true)
                {
                    if (senderEmployee != null)
                        filterId = new Guid(senderEmployee["Id"].ToString());
                    else if (senderOrganization != null)
                        filterId = new Guid(senderOrganization["Id"].ToString());
                    else
                        filterId = Guid.Empty;
                }
            }
            return filterId;
        }

        /// <summary>
        /// Converts one row of RetrieveOpenMessages into a MessageDetail. The values arrive as
        /// strings and are parsed. Id and Subject are always read; the other fields are only parsed
        /// when present.
        /// </summary>
        private MessageDetail ConstructMessageDetail(Dictionary<string, object> message)
        {
            MessageDetail result = new MessageDetail();
            // Guid.Parse throws on a missing or malformed Id, and that exception reaches
            // onFinished on the UI thread.
            result.Id = Guid.Parse(message["Id"] as string);
            if (message["Sent"] != null)
                result.Sent = DateTime.Parse(message["Sent"] as string);
            if (message["Number"] != null)
                result.Number = int.Parse(message["Number"] as string);
            result.Subject = (string)message["Subject"];
            if (message["PlannedDate"] != null)
                result.PlannedDate = DateTime.Parse(message["PlannedDate"] as string);
            if (message["HelpdeskId"] != null)
                result.HelpdeskId = Guid.Parse(message["HelpdeskId"] as string);
            if (message["HelpdeskName"] != null)
                result.HelpdeskName = message["HelpdeskName"] as string;
            return result;
        }

        /// <summary>
        /// The IsLoaded check skips the date changes InitDateFilters makes while the page is still
        /// loading.
        /// </summary>
        private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
                RetrieveOpenMessages();
        }

        private void EndDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
                RetrieveOpenMessages();
        }

        /// <summary>
        /// Debounces keyword typing. Each change aborts the pending timer thread and starts a new
        /// one, so only a pause of 500 ms triggers RetrieveOpenMessages. For example, typing "abc"
        /// quickly runs a single search.
        /// </summary>
        private void KeywordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Aborting the sleeping timer thread cancels the search it would have started.
            if (searchThread != null && searchThread.IsAlive)
                searchThread.Abort();

            Action onSearched = delegate ()
            {
                RetrieveOpenMessages();
            };

            ThreadStart threadStart = delegate
            {
                // The search runs on the UI thread through Dispatcher.Invoke, because
                // RetrieveOpenMessages reads controls.
                Thread.Sleep(500);
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onSearched);
            };

            searchThread = new Thread(threadStart);
            searchThread.Start();

        }
    }
}
