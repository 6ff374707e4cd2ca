/*
 * Lists the attachments of one Outlook mail, or a set of whole mails, as rows of a check box and
 * an editable file name, and validates those names before moving on to the next save page. Rows
 * live in itemsGrid as alternating CheckBox and TextBox children, and every loop walks them in
 * steps of two. Editing or toggling a row updates the selected count and the shared list of names
 * in use, then works out again whether Next is enabled. Next either hands the rows to a message
 * save page, or first checks each save destination on a background thread and marks names that
 * already exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

using Microsoft.Office.Interop.Outlook;
using System.Threading;
using System.IO;
using BelreLor.Properties;

namespace BelreLor
{
    /// <summary>
    /// SaveMailAttachments page function that shows the attachments to save.
    /// </summary>
    public partial class SaveMailAttachments : System.Windows.Navigation.PageFunction<string>
    {
        /// <summary>
        /// Binding source for one row's file name; setting Name keeps the value it replaced in
        /// PreviousName, so the text-change handler can drop the superseded entry from filesNames.
        /// </summary>
        internal class FileName
        {
            public string Name
            {
                get
                {
                    return _fileName;
                }
                set
                {
                    _previousName = _fileName;
                    _fileName = value;
                }
            }

            public string PreviousName
            {
                get
                {
                    return _previousName;
                }
            }

            private string _fileName = string.Empty;
            private string _previousName = string.Empty;
        }

        private SaveMail saveMailPF = null;

        /// <summary>
        /// Names currently shown in the rows, used to spot duplicates while typing;
        /// GenerateUniqueFileName also fills it while rows are first built.
        /// </summary>
        private List<String> filesNames = new List<String>();

        /// <summary>
        /// Count of checked rows; it is set to the row count after building, then moved up or down
        /// by the check box handlers.
        /// </summary>
        private int selectedItems = 0;

        /// <summary>
        /// Set after ScaleWindow has rescaled the page, so the following SizeChanged event only
        /// clears it instead of scaling again.
        /// </summary>
        private bool resizedByScaleWindow = false;

        /// <summary>
        /// Background thread that asks the destinations which names already exist; kept so
        /// AbortThreads can stop it.
        /// </summary>
        private System.Threading.Thread validateThread = null;

        private Microsoft.Office.Interop.Outlook.MailItem _mailitem = null;
        private bool _sendMail;
        private string _selectedPortal;
        private System.Net.ICredentials _credentials = null;
        private Guid _administrationIdToFilter = Guid.Empty;

        #region Public Properties
        /// <summary>
        /// Whole mails to save when Mailitem is null; InitGui also uses it to choose the title
        /// labels.
        /// </summary>
        public MailItem[] MailItems
        {
            get;
            set;
        }

        public MailItem Mailitem
        {
            get
            {
                return _mailitem;
            }
            set
            {
                _mailitem = value;
            }
        }

        public bool SendMail
        {
            get
            {
                return _sendMail;
            }
            set
            {
                _sendMail = value;
            }
        }

        public string SelectedPortal
        {
            get
            {
                return _selectedPortal;
            }
            set
            {
                _selectedPortal = value;
            }
        }

        public string SiteCollectionUrl
        {
            get;
            set;
        }

        public System.Net.ICredentials Credentials
        {
            get
            {
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }

        public Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie AuthCookie
        {
            get;
            set;
        }

        /// <summary>
        /// When set, Next skips the existence check and goes to the message save page, and Next
        /// stays enabled even with no rows checked.
        /// </summary>
        public Dictionary<String, Object> Message
        {
            get;
            set;
        }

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

        public bool MailFromExport
        {
            get;
            set;
        }

        public bool RegisterDistribution
        {
            get;
            set;
        }

        public bool NavigateToDossier
        {
            get;
            set;
        }

        public bool NavigateToProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Destinations whose paths feed the length rule and which are each queried for existing
        /// names; they must be set when Message is null.
        /// </summary>
        public List<Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.DossierDetail> SaveDestinations
        {
            get;
            set;
        }

        public MessageDetail MainMessage
        {
            get;
            set;
        }

        public bool MakeMainMessageDefinitive
        {
            get;
            set;
        }
        #endregion

        public SaveMailAttachments()
        {
            InitializeComponent();
        }

        #region Private Functions

        /// <summary>
        /// Enables or disables the Next-Button depending on the current settings.
        /// </summary>
        private void EnableNextButton()
        {
            // With at least one row checked, Next is disabled if the text box of any checked row
            // has a failing validation binding; unchecked rows are ignored even when invalid.
            if (selectedItems > 0)
            {
                bool result = false;
                // Children alternate check box then text box, so index lands on each check box and
                // index + 1 on its text box.
                for (Int32 index = 0; index < itemsGrid.Children.Count; index += 2)
                {
                    CheckBox checkBox = itemsGrid.Children[index] as CheckBox;
                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked.HasValue)
                        {
                            if (checkBox.IsChecked.Value == true)
                            {
                                TextBox textBox = itemsGrid.Children[index + 1] as TextBox;
                                if (textBox != null && textBox.GetBindingExpression(TextBox.TextProperty).HasError)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                nextButton.IsEnabled = !result;
            }
            else
            {
                // With no rows checked, only a message save can proceed, since it needs no
                // attachments.
                nextButton.IsEnabled = (Message != null);
            }
        }

        private void InitGui()
        {
            // A null MailItems means the page works on the attachments of one mail.
            if (MailItems == null)
            {
                //We are saving an attachment that belongs to a same mailitem
                sameAttachmentsTitleLabel.Content = Properties.Resources.saveMailAttachmentsPF_titleLabel;
                attachmentsLabel.Content = Properties.Resources.saveMailAttachmentsPF_attachmentsLabel;
            }
            else
            {
                //we are saving attachments that come from different mailitems
                sameAttachmentsTitleLabel.Content = Properties.Resources.saveMultipleMailItemsPF_titleLabel;
                attachmentsLabel.Content = Properties.Resources.saveMultipleMailItemsPF_SelectLabel;
            }

            nextButton.Content = Properties.Resources.NextButton;
            previousButton.Content = Properties.Resources.PreviousButton;
            nextButton.IsEnabled = false;
            progressLabel.Visibility = System.Windows.Visibility.Hidden;
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            // Keeps this page instance in the navigation journal, so going back returns to the
            // same rows; Loaded then fires again, which is why both InitItemsGrid overloads build
            // rows only into an empty grid.
            this.KeepAlive = true;

            // Mailitem takes precedence when both are set.
            if (Mailitem != null)
            {
                InitItemsGrid(Mailitem);
            }
            else if (MailItems != null)
            {
                InitItemsGrid(MailItems);
            }
            // Next was disabled above; this works it out again from the new rows, enabling it when
            // every checked row passes validation.
            EnableNextButton();
        }

        private void InitItemsGrid(Microsoft.Office.Interop.Outlook.MailItem mailitem)
        {
            // Builds one row per attachment of the Mailitem property, not the parameter, and only
            // while the grid is still empty.
            if (itemsGrid.Children.Count == 0 && Mailitem != null)
            {
                List<Attachment> attachments = MailUtils.GetAttachments(Mailitem);
                foreach (Attachment attachment in attachments)
                {
                    InitFileNameCheckBoxAndTextBox(attachment, attachment.FileName);
                }
                // Rows start checked before their handlers are attached, so the count is set here
                // instead.
                selectedItems = attachments.Count;
            }
            // Drops the names collected by GenerateUniqueFileName during building; from here on
            // FileNameTextBox_TextChanged alone keeps the list.
            filesNames.Clear();
        }

        /// <summary>
        /// Appends one row: a check box tagged with the attachment or mail it stands for, and a
        /// text box bound to a FileName that holds a deduplicated version of name.
        /// </summary>
        private void InitFileNameCheckBoxAndTextBox(object checkBoxTag, string name)
        {
            // Rows are 30 units apart; with two rows already present the grid has 4 children, so
            // the new row's top margin is 4 / 2 * 30 + 5 = 65.
            Int32 height = (itemsGrid.Children.Count / 2) * 30 + 5;
            CheckBox itemCheckBox = new CheckBox();
            itemCheckBox.IsChecked = false;
            itemCheckBox.VerticalAlignment = VerticalAlignment.Top;
            itemCheckBox.HorizontalAlignment = HorizontalAlignment.Left;
            itemCheckBox.Margin = new Thickness(5, height, 0, 0); ;
            itemCheckBox.Width = 15;
            itemCheckBox.Height = 14;
            itemCheckBox.Tag = checkBoxTag;
            // Checked is subscribed only after this, so the initial check does not raise
            // selectedItems.
            itemCheckBox.IsChecked = true;
            itemCheckBox.Checked += new RoutedEventHandler(CheckBox_Checked);
            itemCheckBox.Unchecked += new RoutedEventHandler(CheckBox_Unchecked);
            itemsGrid.Children.Add(itemCheckBox);

            //FileNames TextBoxes
            TextBox textBox = new TextBox();
            textBox.VerticalAlignment = VerticalAlignment.Top;
            textBox.HorizontalAlignment = HorizontalAlignment.Left;
            textBox.Margin = new Thickness(25, height, 0, 10);
            textBox.Width = 375;
            textBox.Height = 23;
            textBox.TextChanged += new TextChangedEventHandler(FileNameTextBox_TextChanged);
            Binding fileNameTextBoxBinding = new Binding();
            fileNameTextBoxBinding.Path = new PropertyPath("Name");
            fileNameTextBoxBinding.NotifyOnValidationError = true;
            // Validation runs on every keystroke, not when focus leaves the box.
            fileNameTextBoxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            fileNameTextBoxBinding.ValidationRules.Add(new IllegalCharacterValidationRule());
            // ValidatesOnTargetUpdated also validates the first value pushed in from the FileName
            // source, so a bad attachment name shows as an error at once.
            fileNameTextBoxBinding.ValidationRules[0].ValidatesOnTargetUpdated = true;
            textBox.SetBinding(TextBox.TextProperty, fileNameTextBoxBinding);
            // Each validation error works out the Next button state again.
            Validation.AddErrorHandler(textBox, OnTextBoxError);
            LengthValidationRule fileNameLength = new LengthValidationRule();
            // With a message, the length rule checks one path built from the site collection URL,
            // the message attachment library, an empty-Guid folder and the original name;
            // otherwise it checks the path of every save destination.
            if (Message != null)
            {
                fileNameLength.DossierPaths = new List<string>() { SiteCollectionUrl + "/" + Settings.Default.MessageAttachmentDocLibName + "/" + Guid.Empty.ToString() + "/" + name };
            }
            else
            {
                fileNameLength.DossierPaths = SaveDestinations.Select(sd => sd.Path).ToList();
            }
            fileNameLength.ValidatesOnTargetUpdated = true;
            fileNameTextBoxBinding.ValidationRules.Add(fileNameLength);

            FileName fileName = new FileName();
            // A name already used by an earlier row gets a numeric suffix; a second report.pdf
            // becomes report_1.pdf.
            fileName.Name = GenerateUniqueFileName(filesNames, name);
            textBox.DataContext = fileName;
            itemsGrid.Children.Add(textBox);
        }

        /// <summary>
        /// Flags a name that matches one already in the list, then swaps the previous name for the
        /// new one in filesNames and works out Next again.
        /// </summary>
        void FileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string newName = (sender as TextBox).Text;
            string previousName = ((sender as TextBox).DataContext as FileName).PreviousName;
            if (filesNames.Contains(newName))
            {
                FileNameExistValidationRule rule = new FileNameExistValidationRule();
                System.Windows.Controls.ValidationResult ruleResult = rule.Validate(sender as TextBox, null);
                if (!ruleResult.IsValid)
                {
                    //binding to set validation error.
                    BindingExpression bindingExpression = BindingOperations.GetBindingExpression(sender as TextBox, TextBox.TextProperty);
                    // MarkInvalid attaches the error to the binding by hand, because the duplicate
                    // check is not one of the binding's own rules.
                    Validation.MarkInvalid(bindingExpression, new ValidationError(rule, bindingExpression, ruleResult.ErrorContent, null));
                }
            }
            // Adding before removing keeps one entry when the name is unchanged, since List.Remove
            // drops only the first match.
            filesNames.Add(newName);
            filesNames.Remove(previousName);
            EnableNextButton();
        }

        private void InitItemsGrid(Microsoft.Office.Interop.Outlook.MailItem[] mailitems)
        {
            // Builds one row per whole mail, named by Utils.GetFileName, and only while the grid
            // is still empty.
            if (itemsGrid.Children.Count == 0 && MailItems != null && MailItems.Length > 0)
            {
                foreach (MailItem mailitem in MailItems)
                {
                    string name = Utils.GetFileName(mailitem);
                    InitFileNameCheckBoxAndTextBox(mailitem, name);
                }
                selectedItems = MailItems.Length;
            }
            filesNames.Clear();
        }

        /// <summary>
        /// Returns filename unchanged if it is unused; otherwise it inserts _1, _2 and so on before
        /// the text from the last dot, takes the first free number and records the result in
        /// usedFileNames.
        /// </summary>
        private string GenerateUniqueFileName(List<String> usedFileNames, string filename)
        {
            if (usedFileNames.Contains(filename))
            {
                int dotIndex = filename.LastIndexOf(".");
                if (dotIndex < 0)
                {
                    // Without a dot the suffix goes at the end, so notes becomes notes_1.
                    dotIndex = filename.Length;
                }
                // Here name holds the part from the dot on and extension the part before it; for
                // report.pdf, name is .pdf and extension is report, so the first candidate is
                // report_1.pdf.
                string name = filename.Substring(dotIndex);
                string extension = filename.Substring(0, dotIndex);
                int i = 1;
                bool uniqueName = true;
                while (uniqueName)
                {
                    string newValue = extension + "_" + i + name;
                    if (!usedFileNames.Contains(newValue))
                    {
                        filename = newValue;
                        uniqueName = false;
                    }
                    ++i;
                }
            }
            usedFileNames.Add(filename);
            return filename;
        }

        private void ShowException(string msg, System.Exception thrownException)
        {
            ExceptionWindow ew = new ExceptionWindow(msg, thrownException);
            // Replaces the current page with an error page in the same navigation frame.
            this.NavigationService.Navigate(ew);
        }

        /// <summary>
        /// Collects the checked names, asks each save destination on a background thread which of
        /// them exist, then back on the UI thread either flags the existing names or navigates to
        /// SaveMail.
        /// </summary>
        private void ValidateFilenamesAndSave()
        {
            List<string> fileNames = new List<string>();
            bool[] fileNamesExist = null;
            // Runs when a destination answers with a 401: it prompts for credentials, fetches a
            // fresh cookie for the site and starts the whole check again; cancelling the prompt
            // ends the attempt.
            System.Action onAuthError = () =>
            {
                bool cancel;
                Credentials = CredentialsWindow.GetCredentials(SiteCollectionUrl, SiteCollectionUrl, new CredentialsWindow(), out cancel);
                if (!cancel)
                {
                    // get Authentication cookie...
                    using (Welrero.CommunicationCentre.WebClients.WebClient ws = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        // The cast assumes the credentials window returns a NetworkCredential.
                        AuthCookie = ws.DocumentManagementService.GetCookieForSite(SiteCollectionUrl, ((System.Net.NetworkCredential)Credentials).UserName, ((System.Net.NetworkCredential)Credentials).Password);
                        ValidateFilenamesAndSave();
                    }
                }
            };

            Action<string, System.Exception> onError = (error, ex) => { ShowException(error, ex); };

            bool errorOccured = false;
            // Runs on the UI thread after the background work, with the merged results; on error
            // it only hides the progress indicators.
            Action<bool[], bool> onFinished = (namesExist, error) =>
            {
                if (!error)
                {
                    bool show = false;
                    if (namesExist != null && namesExist.Length > 0)
                    {
                        // namesExist follows the order of fileNames, which holds checked rows
                        // only, so index moves on at checked rows and not at every pair.
                        int index = 0;
                        for (int i = 0; i < itemsGrid.Children.Count; i += 2)
                        {
                            CheckBox cb = itemsGrid.Children[i] as CheckBox;
                            if (cb != null)
                            {
                                if (cb.IsChecked.HasValue)
                                {
                                    if (cb.IsChecked.Value)
                                    {
                                        if (namesExist[index] == true)
                                        {
                                            // Any existing name stops navigation so the user can
                                            // rename it.
                                            show = true;
                                            TextBox tb = itemsGrid.Children[i + 1] as TextBox;
                                            FileNameValidationRule rule = new FileNameValidationRule();
                                            System.Windows.Controls.ValidationResult ruleResult = rule.Validate(tb, null);
                                            if (!ruleResult.IsValid)
                                            {
                                                //binding to set validation error.
                                                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
                                                Validation.MarkInvalid(bindingExpression, new ValidationError(rule, bindingExpression, ruleResult.ErrorContent, null));
                                            }
                                        }
                                        ++index;
                                    }
                                }
                            }
                        }
                    }

                    // Nothing clashed, which includes the case where no destination returned
                    // results, so the save goes ahead with the checked rows.
                    if (!show)
                    {
                        saveMailPF = new SaveMail();
                        saveMailPF.ItemsSaveAction = ConstructItemsSaveAction();
                        saveMailPF.SaveDestinations = this.SaveDestinations;
                        saveMailPF.SelectedPortal = this.SelectedPortal;
                        saveMailPF.SiteCollectionUrl = this.SiteCollectionUrl;
                        saveMailPF.Mailitem = this.Mailitem;
                        saveMailPF.Credentials = this.Credentials;
                        saveMailPF.AuthCookie = this.AuthCookie;
                        saveMailPF.MailFromExport = this.MailFromExport;
                        saveMailPF.AdministrationIdToFilter = this.AdministrationIdToFilter;
                        saveMailPF.RegisterDistribution = this.RegisterDistribution;
                        saveMailPF.NavigateToDossier = this.NavigateToDossier;
                        saveMailPF.NavigateToProperties = this.NavigateToProperties;

                        this.NavigationService.Navigate(saveMailPF);
                    }
                }
                progressLabel.Visibility = System.Windows.Visibility.Hidden;
                progressBar.Visibility = System.Windows.Visibility.Hidden;
            };
            progressLabel.Content = Properties.Resources.saveMailAttachmentsPF_progress_checkingfilenames;
            progressLabel.Visibility = System.Windows.Visibility.Visible;
            progressBar.Visibility = System.Windows.Visibility.Visible;
            nextButton.IsEnabled = false;

            
            // Reads the names on the UI thread, since the background thread works only on this
            // list and not on the controls.
            for (int index = 0; index < itemsGrid.Children.Count; index += 2)
            {
                CheckBox checkBox = itemsGrid.Children[index] as CheckBox;
                TextBox textBox = itemsGrid.Children[index + 1] as TextBox;
                if (checkBox != null && textBox != null)
                {
                    if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                    {
                        fileNames.Add(textBox.Text);
                    }
                }
            }

            ThreadStart start = delegate()
            {
                try
                {
                    // Destinations are skipped once the page is no longer visible.
                    foreach (var destination in SaveDestinations)
                    {
                        if (this.IsVisible)
                        {
                            using (Welrero.CommunicationCentre.WebClients.WebClient ws = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                            {
                                bool[] exist = ws.DocumentManagementService.CheckItemsExistInListById(destination.Path, destination.DocumentLibraryId, fileNames.ToArray());
                                // Results are combined with a logical OR, so a name counts as
                                // existing if any destination has it; [false, true] and [true,
                                // false] give [true, true].
                                if (fileNamesExist == null)
                                {
                                    fileNamesExist = exist;
                                }
                                else
                                {
                                    #region Merge
                                    for (Int32 index = 0; index < fileNamesExist.Length; ++index)
                                    {
                                        if (fileNamesExist[index] == false && exist[index] == true)
                                        {
                                            fileNamesExist[index] = true;
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // An authentication failure is recognised only by 401 appearing in the
                    // exception message.
                    if (ex.Message.Contains("401") == true)
                    {
                        errorOccured = true;
                        // Dispatcher.Invoke runs the handler on the UI thread and waits for it, so
                        // the credentials prompt finishes before onFinished is dispatched.
                        this.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            onAuthError);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            onError, ex.Message, ex);
                        string logmsg = "filenames:";
                        fileNames.ForEach(fn => logmsg += fn + ",");
                        logmsg += "-exception: " + ex.Message;
                        Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.SaveMailAttachments", "ValidateFilenamesAndSave-Utils.CheckItemsExistInList:"+ logmsg, ex);
                        errorOccured = true;
                    }
                }
                // Reached after success and after any caught exception; errorOccured is true after
                // an exception, so no navigation follows a failure.
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    onFinished, fileNamesExist, errorOccured);
            };
            validateThread = new Thread(start);
            validateThread.Start();
        }

        /// <summary>
        /// Pairs each checked row with its edited name and with what it saves: an Attachment for a
        /// single mail, or a MailItem otherwise.
        /// </summary>
        private ArrayList ConstructItemsSaveAction()
        {
            // Rows were built from the same GetAttachments list, so row position lines up with
            // attachment index.
            List<Attachment> mailAttachments = MailUtils.GetAttachments(Mailitem);
            ArrayList itemsSaveAction = new ArrayList();
            int index = 0;
            for (int i = 0; i < itemsGrid.Children.Count; i = i + 2)
            {
                CheckBox checkBox = itemsGrid.Children[i] as CheckBox;
                TextBox textBox = itemsGrid.Children[i + 1] as TextBox;
                if (checkBox != null && textBox != null)
                {
                    if (checkBox.IsChecked.Value)
                    {
                        if (Mailitem != null)
                        {
                            // single mail...
                            Pair<Attachment, string> actionItem = new Pair<Attachment, string>(mailAttachments[index], textBox.Text);
                            itemsSaveAction.Add(actionItem);
                        }
                        else if (MailItems != null)
                        {
                            // multiple mails...
                            Pair<MailItem, string> actionItem = new Pair<MailItem, string>(MailItems[index], textBox.Text);
                            itemsSaveAction.Add(actionItem);
                        }
                    }
                }
                // index counts every row, checked or not, because it addresses the source list by
                // row position.
                ++index;
            }
            return itemsSaveAction;
        }
        #endregion

        #region "Internal Functions"
        /// <summary>
        /// Stops the name check if it is still running.
        /// </summary>
        internal void AbortThreads()
        {
            if (validateThread != null && validateThread.IsAlive == true)
            {
                validateThread.Abort();
            }
        }
        #endregion

        #region Event Handling
        private void SaveMailAtachments_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a message the names are first checked against the destinations; with one,
            // the rows go straight to SaveMessage without that check.
            if (Message == null)
            {
                ValidateFilenamesAndSave();
            }
            else
            {
                SaveMessage saveMessagePF = new SaveMessage();
                saveMessagePF.AdministrationIdToFilter = this.AdministrationIdToFilter;
                saveMessagePF.SiteCollectionUrl = this.SiteCollectionUrl;
                saveMessagePF.Message = this.Message;
                saveMessagePF.Mailitem = this.Mailitem;
                saveMessagePF.AttachmentSaveAction = ConstructItemsSaveAction();
                saveMessagePF.SelectedPortal = this.SelectedPortal;
                saveMessagePF.MainMessage = this.MainMessage;
                saveMessagePF.MakeMainMessageDefinitive = this.MakeMainMessageDefinitive;
                this.NavigationService.Navigate(saveMessagePF);
            }
        }

        private void OnTextBoxError(object sender, ValidationErrorEventArgs e)
        {
            EnableNextButton();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null && NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Keeps selectedItems in step with the number of checked rows.
            --selectedItems;
            EnableNextButton();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ++selectedItems;
            EnableNextButton();
        }

        private void SaveMailAtachments_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A SizeChanged event that follows a scaling pass only clears the flag, so one rescale
            // does not set off another.
            if (!resizedByScaleWindow)
            {
                if (WccWindow.ScaleWindow(this) && !resizedByScaleWindow)
                {
                    mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    resizedByScaleWindow = true;
                }
                else
                {
                    mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
            else
            {
                resizedByScaleWindow = false;
            }
        }
        #endregion
    }
}
