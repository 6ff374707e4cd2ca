/*
 * Saves a message record through the web service on a background thread once the page loads. It
 * then uploads the mail item's queued attachments to that record and lets the user close the
 * window, optionally opening the saved message in a browser. PersistMessage and SaveAttachments
 * each start a worker thread and pass every UI change back through Dispatcher.Invoke to local
 * delegates that call SetProgress, which appends to the status text. PersistMessage's finished
 * handler starts SaveAttachments, and both methods read the Message dictionary returned by the
 * save. Previous and Finish are disabled while work runs, and only the finish and error paths
 * enable Finish again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Office.Interop.Outlook;

using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.Foundation;
using System.Windows.Navigation;
using System.Threading;
using Exception = System.Exception;

namespace BelreLor
{
    /// <summary>
	/// Interaction logic for SaveMessage.xaml
	/// </summary>
	public partial class SaveMessage : PageFunction<string>
	{
        /// <summary>
        /// Administration id added as the "adm" query value of the browser link built in
        /// FinishButton_Click; the default Guid.Empty leaves that parameter out.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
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
        /// Record whose Id gets a DefinitiveDate after the new message has been saved; it is read
        /// only when MakeMainMessageDefinitive is true.
        /// </summary>
        public MessageDetail MainMessage { get; set; }
        public bool MakeMainMessageDefinitive { get; set; }

        /// <summary>
        /// Field values sent to the service for the new message. PersistMessage replaces this with
        /// the dictionary the service returns, and the later "Number" and "Id" lookups read that
        /// returned dictionary.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Message { get; set; }
        /// <summary>
        /// Outlook item whose subject can receive the message number; it is saved in PersistMessage
        /// and again in SaveAttachments.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MailItem Mailitem { get; set; }
        /// <summary>
        /// Each entry is read as a Pair of an Outlook attachment and the file name to store it
        /// under; null or an empty list means no attachment upload is started.
        /// </summary>
        public System.Collections.ArrayList AttachmentSaveAction { get; set; }
        public string SelectedPortal { get; set; }
        

        /// <summary>
        /// Base address for the web clients, the log calls and the prefix check on the browser
        /// link. SaveAttachments appends a trailing slash when it is missing, which also changes
        /// the value FinishButton_Click later compares against.
        /// </summary>
        public string SiteCollectionUrl { get; set; }
        /// <summary>
        /// Set when ScaleWindow returned true inside the size handler, so that the next SizeChanged
        /// event is ignored once and the flag is cleared.
        /// </summary>
        private bool resizedByScaleWindow;

        public SaveMessage()
        {
            InitializeComponent();
            InitGui();
        }

        /// <summary>
        /// Fills the texts from localized resources and hides the progress controls and the
        /// navigate option; the save methods show and hide them again as work starts and ends.
        /// </summary>
        private void InitGui() {
            saveMessageTitleLabel.Content = Properties.Resources.SaveMessage_titlelabel;
            navigateCheckBox.Content = Properties.Resources.SaveMessage_navigateCheckBox;

            previousButton.Content = Properties.Resources.PreviousButton;
            finishButton.Content = Properties.Resources.FinishButton;

            progressBar.Visibility = Visibility.Hidden;
            progressLabel.Visibility = Visibility.Hidden;

            navigateCheckBox.Visibility = Visibility.Hidden;

            statusSaveMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// A null or empty title keeps the current progress label; a non-empty message is appended
        /// as a new line, so the text block holds the whole log. Foreground applies to the entire
        /// block: an error turns all earlier lines red, and any later non-error call turns them
        /// black again. An error also hides the progress bar and enables Finish.
        /// </summary>
        private void SetProgress(string title, string message, bool error) {
            if (!string.IsNullOrEmpty(title))
                progressLabel.Content = title;

            if (!string.IsNullOrEmpty(message)) {
                saveMessageTextBlock.Text += message + "\r\n";
            }

            if (error) {
                progressBar.Visibility = Visibility.Hidden;
                saveMessageTextBlock.Foreground = Brushes.Red;
                finishButton.IsEnabled = true;
            } else {
                saveMessageTextBlock.Foreground = Brushes.Black;
            }
        }

        private void PersistMessage()
        {

            // Counted once on the UI thread before the worker starts; onFinished uses this count
            // to decide whether to start the attachment upload.
            var noOfAttachmentsSave = AttachmentSaveAction == null ? 0 : AttachmentSaveAction.Count;

            Action<string, string> onProgress = delegate(string title, string msg)
            {
                SetProgress(title, msg, false);             
            };

            // Runs on the UI thread, where ShowDialog blocks; because the worker calls it through
            // Dispatcher.Invoke, the worker also waits until the user closes the exception window.
            Action<string, Exception> onError = delegate(string msg, Exception thrownException)
            {
                ExceptionWindow exceptonWindoW = new ExceptionWindow(msg, thrownException);
                exceptonWindoW.ShowDialog();

                progressBar.Visibility = Visibility.Hidden;
                finishButton.IsEnabled = true;

                navigateCheckBox.Visibility = Visibility.Hidden;
            };

            // Used for both success and failure, and in both cases it starts SaveAttachments when
            // attachments are queued; that method disables Finish again until the uploads end.
            Action<string, bool> onFinished = delegate (string msg, bool Error)
            {
                progressBar.Visibility = Visibility.Hidden;
                progressLabel.Visibility = Visibility.Hidden;
                finishButton.IsEnabled = true;
                navigateCheckBox.Visibility = Visibility.Visible;
                SetProgress("", msg, Error);

                if (AttachmentSaveAction != null && noOfAttachmentsSave > 0) { 
                    SaveAttachments();
                }
            };
            

            // Locks the page before the worker starts; nothing in this class enables the Previous
            // button again.
            progressBar.Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Visible;
            previousButton.IsEnabled = false;
            finishButton.IsEnabled = false;
            navigateCheckBox.Visibility = Visibility.Hidden;

            // Service and Outlook calls run on this worker so the UI thread stays responsive;
            // every control change inside goes through Dispatcher.Invoke, which waits for the
            // delegate to return.
            Thread thread = new Thread(delegate()
            {
                // The arguments map onto onProgress as title null and message text, so only the
                // log gets a line and the label keeps its text.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, null, Properties.Resources.saveMessage_saveMessage);

                try
                {
                    using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        bool errorOccured = false;
                        try
                        {
                            // The returned dictionary replaces Message, so the Number and Id read
                            // later come from the service's answer and not from the values that
                            // were sent.
                            Message = webClient.CoreService.UpdateBusinessObject("Message", Guid.Empty, Message);
                        }
                        catch (Exception ex)
                        {
                            Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SaveMessage", "PersistMessage:" + Properties.Resources.ErrorSavingMessage, ex);
                            // Logs first, then shows the dialog; the onProgress call after it
                            // writes the error into the log in black, because onProgress always
                            // passes false for the error flag.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onError, Properties.Resources.ErrorSavingMessage, ex);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, null, Properties.Resources.ErrorSavingMessage);
                            errorOccured = true;
                        }

                        // After a failed save the subject is left alone and onFinished is not
                        // called from this block, so no attachment upload starts from here.
                        if (!errorOccured)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, null, Properties.Resources.saveMessage_addNumber);
                            if (Properties.Settings.Default.AddMessageNumberToEmailSubject)
                            {
                                // For a subject "Invoice", a resource prefix P and a returned
                                // number 42, the subject becomes "Invoice [P42]".
                                Mailitem.Subject = Mailitem.Subject + " [" + Properties.Resources.saveMessage_numberPrefix + Message["Number"].ToString() + "]";
                            }
                            // Runs whether or not the subject was changed.
                            Mailitem.Save();

                            // onFinished runs synchronously here and, when attachments are queued,
                            // starts the attachment thread before the definitive update below is
                            // sent.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, Properties.Resources.saveMessage_saveMessageSuccess, false);
                        }

                        // Sends only DefinitiveDate, set to the local current time, for
                        // MainMessage.Id; it is skipped when the first save failed.
                        if (MakeMainMessageDefinitive && !errorOccured)
                        { 
                            System.Collections.Generic.Dictionary<string, object> updateValues = new System.Collections.Generic.Dictionary<string, object>();
                            updateValues.Add("DefinitiveDate", DateTime.Now);
                            webClient.CoreService.UpdateBusinessObject("Message", MainMessage.Id, updateValues);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from creating the web client, from the Outlook calls and
                    // from the definitive update, and shows the exception text in red; onFinished
                    // still starts the attachment upload when entries are queued.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, ex.Message, true);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Uploads each queued attachment as base64 to the saved message record, one per loop pass,
        /// on its own worker thread; the first failure ends the loop and is reported in red.
        /// </summary>
        private void SaveAttachments()
        {
            Action<string, string> onProgress = delegate(string title, string msg)
            {
                SetProgress(title, msg, false);
            };

            // On error it only appends the red text, whose SetProgress branch hides the bar and
            // enables Finish; the progress label and the navigate option keep their state.
            Action<string, bool> onFinished = delegate(string msg, bool Error)
            {
                if (Error)
                {
                    SetProgress("", msg, Error);
                    return;
                }

                progressBar.Visibility = Visibility.Hidden;
                progressLabel.Visibility = Visibility.Hidden;
                finishButton.IsEnabled = true;

                navigateCheckBox.Visibility = Visibility.Visible;
            };

            progressBar.Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Visible;

            navigateCheckBox.Visibility = Visibility.Hidden;
            previousButton.IsEnabled = false;
            finishButton.IsEnabled = false;

            Thread thread = new Thread(delegate() {
                try
                {
                    Mailitem.Save();

                    if (!SiteCollectionUrl.EndsWith("/")) { SiteCollectionUrl = SiteCollectionUrl + "/"; }

                    for (int i = 0; i < AttachmentSaveAction.Count; i++)
                    {
                        // An entry of another type gives null here, so the next line throws and
                        // the outer catch reports it.
                        Pair<Attachment, string> attachmentSaveAction = AttachmentSaveAction[i] as Pair<Attachment, string>;

                        Attachment attachment = attachmentSaveAction.First;
                        string attachmentName = attachmentSaveAction.Second;
                        
                        // The attachment is written to a fresh temp file through SaveAsFile and
                        // read fully into memory; the finally block deletes the file even when
                        // saving or reading fails.
                        string tempFile = System.IO.Path.GetTempFileName();
                        byte[] b;
                        try
                        {
                            attachment.SaveAsFile(tempFile);

                            using (System.IO.FileStream fs = System.IO.File.OpenRead(tempFile))
                            {
                                b = new byte[fs.Length];
                                fs.Read(b, 0, (int)fs.Length);
                            }
                        }
                        finally
                        {
                            System.IO.File.Delete(tempFile);
                        }
                        // Every three bytes become four characters, so the uploaded text is about
                        // a third larger than the file.
                        string fileString = System.Convert.ToBase64String(b);

                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, null, Properties.Resources.saveMessage_startSaveAttachtment + attachmentName);
                        try
                        {
                            // A new client is made for each attachment. A failure is logged and
                            // replaced by an exception whose text is the localized error plus the
                            // attachment name, which the outer catch shows, so later attachments
                            // are not sent.
                            using (WebClient webClient = new WebClient(SiteCollectionUrl, true))
                            {
                                // Message["Id"] is unboxed as a Guid, so it relies on the Id
                                // returned by the save in PersistMessage.
                                webClient.DocumentManagementService.AddFileToDatabase((Guid)Message["Id"], attachmentName, fileString);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "SaveMessage", "SaveAttachments: " + Properties.Resources.ErrorSavingAttachement, ex);
                            throw new Exception(Properties.Resources.saveMessage_errorSaveAttachtment + attachmentName);
                        }

                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onProgress, null, Properties.Resources.saveMessage_endSaveAttachtment + attachmentName);
                    }

                    // An empty message means only the controls are reset.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, "", false);
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onFinished, ex.Message, true);
                }
            });

            thread.Start();            
        }

        /// <summary>
        /// NavigationService is null when the page is not hosted in a navigation container, and
        /// CanGoBack is false on the first page, so in both cases the click does nothing.
        /// </summary>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null && NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

		private void FinishButton_Click(object sender, RoutedEventArgs e)
		{ 
            if (navigateCheckBox.IsChecked.Value || navigateCheckBox.IsChecked.Value)
            {
                Uri uri = new Uri(SiteCollectionUrl);
                //Navigate to message
                string url = "https://" + uri.Authority + Properties.Settings.Default.RegisterMessagePath + "?key=" + Message["Id"].ToString();
                if (AdministrationIdToFilter != Guid.Empty)
                    url = url + "&adm=" + AdministrationIdToFilter.ToString();

                if (url != null && url.StartsWith(SiteCollectionUrl))
                    System.Diagnostics.Process.Start(url);
            }
            NavigationWindow.GetWindow(this).DialogResult = true;
            NavigationWindow.GetWindow(this).Close();
		}

        /// <summary>
        /// Chooses scrollbar visibility from the ScaleWindow result and then starts the save, so
        /// saving begins as soon as the page has loaded.
        /// </summary>
        private void CreateMessage_Loaded(object sender, RoutedEventArgs e)
        {
            mainScrollViewer.VerticalScrollBarVisibility = WccWindow.ScaleWindow(this) ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;

            PersistMessage();
        }

        /// <summary>
        /// The flag makes the event that follows a true ScaleWindow result return early once, so
        /// that event is not scaled again.
        /// </summary>
        private void CreateMessage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (resizedByScaleWindow)
            {
                resizedByScaleWindow = false;
                return;
            }

            if (WccWindow.ScaleWindow(this))
            {
                mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                resizedByScaleWindow = true;
            }
            else
            {
                mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
        }
	}
}
