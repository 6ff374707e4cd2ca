/*
 * Saves an Outlook mail, a Word document, an Excel workbook or a set of mail attachments into
 * every dossier in SaveDestinations, and shows progress on this page while it works. The page is
 * filled through its properties before it loads. On Loaded it either closes at once (SendMail) or
 * starts one background thread, running SaveFileToDossiers or SaveAttachmentsToDossiers. Each
 * thread writes the item to a temp file, reads it back as base64, deletes the file, uploads it to
 * each destination through Utils.SaveFile and, for mails, sets sender, receiver and
 * document-number data. Every UI change goes through Dispatcher.Invoke into the onProgress and
 * onFinished delegates. On success onFinished may register a distribution, navigates and then
 * closes the window; on failure it shows the close button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using System.Net;
using System.Linq;
using Welrero.CommunicationCentre.WebClients;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SaveMail.xaml
    /// </summary>
    public partial class SaveMail : PageFunction<string>
    {
        /// <summary>
        /// Holds the thread started by whichever save method ran; AbortThreads reads it to stop a
        /// save that is still running.
        /// </summary>
        private Thread saveThread;
        /// <summary>
        /// Holds the thread started by SaveDistribution; AbortThreads stops it too if it is still
        /// alive.
        /// </summary>
        private Thread createDistributionThread;

        /// <summary>
        /// Starts as "#", is reset to empty by SaveAttachmentsToDossiers, and then gets "#" + party
        /// GUID + ";" for each relation dossier whose attachment save failed; after one failure it
        /// reads "#&lt;guid&gt;;".
        /// </summary>
        private string failedPartyGuids = "#";
        /// <summary>
        /// Set to the current destination's path inside the save loops and reset to null when a
        /// thread starts, so the outer catch blocks can log the last destination that was tried.
        /// </summary>
        private string dossierUri = "";
        /// <summary>
        /// Filled by SaveFileToDossiers with one entry per destination; SaveDistribution hands it
        /// to MailUtils.CreateDistribution, and Navigate takes the first entry's file name, falling
        /// back to FileName when the list is null or empty.
        /// </summary>
        private List<SaveResult> saveResults;
        private ObservableCollection<IndividualDistribution> individualDistributions = new ObservableCollection<IndividualDistribution>();

        private Outlook.MailItem _mailitem;
        private Word.Document _activeDocument;
        private Excel.Workbook _workbook;
        private string _extension;
        private bool _sendMail;
        private string _fileName;
        private string _selectedPortal;
        private string _siteCollectionUrl;
        private bool _saveToAllRelationDossiers;
        private ICredentials _credentials;
        private bool _attachDocNumber;
        private ArrayList _itemsSaveAction;
        private List<Guid> _partiesWithDossier;
        /// <summary>
        /// Guid.Empty unless the caller sets it; passed unchanged to every party lookup by e-mail
        /// address in DetermineSender and DetermineReceiver.
        /// </summary>
        private Guid _administrationIdToFilter = Guid.Empty;
        
        /// <summary>
        /// AttachDocNumber starts as true, so saved mails get a document number unless the caller
        /// or the attachment path turns it off. KeepAlive keeps this page instance in the
        /// navigation journal instead of rebuilding it.
        /// </summary>
        public SaveMail()
        {
            InitializeComponent();
            AttachDocNumber = true;

            this.KeepAlive = true;
        }

        /// <summary>
        /// The mail being saved, and also the source of sender, receiver and sent date.
        /// SaveFileToDossiers checks ActiveDocument and Workbook first, so the mail itself is saved
        /// only when both are null.
        /// </summary>
        public Outlook.MailItem Mailitem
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

        public Word.Document ActiveDocument
        {
            get
            {
                return _activeDocument;
            }
            set
            {
                _activeDocument = value;
            }
        }

        public Excel.Workbook Workbook
        {
            get
            {
                return _workbook;
            }
            set
            {
                _workbook = value;
            }
        }

        /// <summary>
        /// Extension without a leading dot, such as "docx" or "xlsx"; DetermineFormat matches it
        /// exactly and sends any other value to a default format.
        /// </summary>
        public string Extension
        {
            get
            {
                return _extension;
            }
            set
            {
                _extension = value;
            }
        }

        /// <summary>
        /// When true, the Loaded handler closes the window with DialogResult true and saves
        /// nothing.
        /// </summary>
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

        /// <summary>
        /// Together with MailFromExport, makes SaveFileToDossiers save a copy of the mail whose
        /// attachments are replaced by an HTML table of their GUIDs and file names.
        /// </summary>
        public bool SkipAttachments { get; set; }

        /// <summary>
        /// Returns the first destination flagged as subject dossier, or null when SaveDestinations
        /// is null or holds none.
        /// </summary>
        public Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.DossierDetail SubjectDossierDetail
        {
            get
            {
                if (this.SaveDestinations == null) return null;

                return this.SaveDestinations.Where(sd => sd.IsSubjectDossier == true).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as SubjectDossierDetail, but returns an empty string instead of null when
        /// there is no subject dossier.
        /// </summary>
        public string SubjectDossierPath
        {
            get
            {
                string result = string.Empty;

                if (this.SubjectDossierDetail != null)
                {
                    result = this.SubjectDossierDetail.Path;
                }

                return result;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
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

        /// <summary>
        /// Computed on first read from SelectedPortal. An unknown result or any exception leaves it
        /// as an empty string, and because an empty value starts the lookup again, every later read
        /// retries until a lookup succeeds or a value is set.
        /// </summary>
        public string SiteCollectionUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_siteCollectionUrl))
                {
                    try
                    {
                        bool siteCollectionUrlIsUnknown;
                        _siteCollectionUrl = Utils.DetermineSiteCollectionUrl(SelectedPortal, out siteCollectionUrlIsUnknown);

                        if (siteCollectionUrlIsUnknown)
                        {
                            _siteCollectionUrl = string.Empty;
                        }

                    }
                    catch
                    {
                        _siteCollectionUrl = string.Empty;
                    }
                }

                return _siteCollectionUrl;
            }
            set
            {
                _siteCollectionUrl = value;
            }
        }

        public bool SaveToAllRelationDossiers
        {
            get
            {
                return _saveToAllRelationDossiers;
            }
            set
            {
                _saveToAllRelationDossiers = value;
            }
        }

        /// <summary>
        /// The save code casts this to NetworkCredential and reads its UserName, so callers must
        /// supply a NetworkCredential for the upload and property steps to work.
        /// </summary>
        public ICredentials Credentials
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

        /// <summary>
        /// Passed as-is to Utils.SaveFile with every upload.
        /// </summary>
        public Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie AuthCookie { get; set; }

        /// <summary>
        /// Decides whether a document number is fetched after each mail upload and added to the
        /// subject. The Loaded handler sets it to false before starting the attachment save.
        /// </summary>
        public bool AttachDocNumber
        {
            get
            {
                return _attachDocNumber;
            }
            set
            {
                _attachDocNumber = value;
            }
        }

        /// <summary>
        /// A non-null list sends Loaded into the attachment path. Entries are
        /// Pair&lt;Outlook.Attachment, string&gt; or Pair&lt;Outlook.MailItem, string&gt;, and the
        /// string is the file name used in the dossier.
        /// </summary>
        public ArrayList ItemsSaveAction
        {
            get
            {
                return _itemsSaveAction;
            }
            set
            {
                _itemsSaveAction = value;
            }
        }

        public List<Guid> PartiesWithDossier
        {
            get
            {
                return _partiesWithDossier;
            }
            set
            {
                _partiesWithDossier = value;
            }
        }

        /// <summary>
        /// Passed to Utils.GetWccPartyBasedOnEmailAdress to narrow party lookups by e-mail address.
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
        /// Passed to MailUtils.CreateDistribution when a distribution is registered.
        /// </summary>
        public List<Guid> DistributionListIds { get; set; }

        public bool IsExplicitCommunicationChannel { get; set; }

        public bool OverruleFilterDenyDuplicateMemberMailing { get; set; }

        public string DataSourceLocation { get; set; }

        /// <summary>
        /// Indicates whether the mail is sent from the export to Outlook functionality.
        /// </summary>
        public bool MailFromExport { get; set; }

        public Dictionary<string, object> SelectedChannel { get; set; }

        /// <summary>
        /// Read by onFinished after a successful save; SaveDistribution also needs MailFromExport
        /// before it does anything.
        /// </summary>
        public bool RegisterDistribution { get; set; }

        /// <summary>
        /// Either this or NavigateToProperties makes Navigate open a location once the save has
        /// succeeded.
        /// </summary>
        public bool NavigateToDossier { get; set; }

        /// <summary>
        /// Makes Navigate open the edit form of the saved item instead of the dossier path, when
        /// the first destination has a library id.
        /// </summary>
        public bool NavigateToProperties { get; set; }

        /// <summary>
        /// The dossiers to save into. Both save loops run foreach over it, so a null list throws
        /// inside the thread and is reported through the outer catch as a failed save.
        /// </summary>
        public List<Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.DossierDetail> SaveDestinations { get; set; }
        

        #region Private methods

        /// <summary>
        /// Sets the texts and hides the finish button and progress controls until a save starts.
        /// The main scroll bar is shown or hidden according to what WccWindow.ScaleWindow returns
        /// for this page.
        /// </summary>
        private void InitGui()
        {
            sameMailTitleLabel.Content = Properties.Resources.savemailPF_titlelabel;
            finishButton.Content = Properties.Resources.CloseButton;

            finishButton.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Hidden;
            progressLabel.Visibility = Visibility.Hidden;

            statusSaveMailScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            mainScrollViewer.VerticalScrollBarVisibility = WccWindow.ScaleWindow(this) ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Ignores I/O and access errors so that a temp file that cannot be removed never stops a
        /// save. File.Delete does not throw for a file that does not exist, and other exception
        /// types still propagate.
        /// </summary>
        private static void DeleteTempFile(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Shows the error window modally, so the caller waits until the user closes it.
        /// </summary>
        private void ShowException(string msg, Exception thrownException)
        {
            ExceptionWindow expWindow = new ExceptionWindow(msg, thrownException);
            expWindow.ShowDialog();
        }

        /// <summary>
        /// Touches controls, so it must run on the UI thread; the worker threads reach it only
        /// through Dispatcher.Invoke and onProgress. A null or empty title keeps the current label,
        /// and each message is added as its own line, red for errors and black otherwise.
        /// </summary>
        private void SetProgress(string title, string message, bool error)
        {
            if (!string.IsNullOrEmpty(title))
            {
                progressLabel.Content = title;
            }

            SolidColorBrush brush = error ? Brushes.Red : Brushes.Black;
            statusSaveMailTextBlock.Inlines.Add(new Run(message) { Foreground = brush });
            statusSaveMailTextBlock.Inlines.Add(new Run(Environment.NewLine));
        }

        /// <summary>
        /// Saves the whole mail, document or workbook to each destination on a new thread. The temp
        /// file is made first, so an error there stops everything. Then each destination gets an
        /// upload and, for mails, property and document-number steps. The first error across all
        /// destinations decides whether onFinished reports success or failure.
        /// </summary>
        private void SaveFileToDossiers()
        {
            // Wraps SetProgress in a delegate with a fixed signature, so the thread can pass it to
            // Dispatcher.Invoke along with its arguments.
            Action<string, string, bool> onProgress = (title, msg, errorOccurred) =>
            {
                SetProgress(title, msg, errorOccurred);
            };

            // Runs on the UI thread. On success it registers the distribution if asked, navigates
            // and then closes the window, so SaveDistribution and Navigate both read saveResults
            // while the page is still open. On error the window stays open with only the close
            // button shown.
            Action<string, bool> onFinished = (msg, Error) =>
            {
                progressBar.Visibility = Visibility.Collapsed;
                progressLabel.Visibility = Visibility.Collapsed;

                SetProgress("", msg, Error);
                if (!Error)
                {
                    if (RegisterDistribution)
                    {
                        SaveDistribution();
                    }
                    Navigate();

                    // Setting DialogResult only works on a window opened with ShowDialog; WPF
                    // throws otherwise.
                    Window.GetWindow(this).DialogResult = true;
                    Window.GetWindow(this).Close();
                }
                else
                {
                    finishButton.Visibility = Visibility.Visible;
                }
            };

            // The progress controls are shown before the thread starts, so they appear even if the
            // first status message comes late.
            progressBar.Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Visible;
            
            // The thread body. Everything inside it that touches the UI goes through
            // Dispatcher.Invoke, and its outer catch blocks make sure onFinished runs when an
            // unexpected exception occurs.
            ThreadStart saveThreadStart = new ThreadStart(() =>
            {
                string dossierName = "";
                try
                {
                    // Calls onProgress with a null title (the label keeps its text), the status
                    // message and false for "no error".
                    Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_lookingUpDossiers, false);

                    //Save item to temp folder
                    string errorSavingFile = null;
                    // GetTempFileName creates an empty file with a unique name and returns its
                    // path; each branch below overwrites it with the item's content.
                    string tempPath = System.IO.Path.GetTempFileName();
                    
                    // Only the document and workbook branches use this; DetermineFormat replaces
                    // the default before either one runs.
                    object format = Word.WdSaveFormat.wdFormatDocumentDefault;
                    try
                    {
                        format = DetermineFormat();

                        if (ActiveDocument != null)
                        {
                            // Word writes the document to the temp path in the chosen format,
                            // overwriting the empty file.
                            ActiveDocument.SaveAs(tempPath, format);
                        }
                        else if (Workbook != null)
                        {
                            // The empty temp file is deleted and a new name is built in the same
                            // folder, so Excel saves to a path where no file exists; for example a
                            // path ending in tmpAB12.tmp becomes the same folder plus a new GUID
                            // and ".tmp".
                            DeleteTempFile(tempPath);
                            tempPath = tempPath.Substring(0, tempPath.LastIndexOf(@"\") + 1) + Guid.NewGuid().ToString() + ".tmp";

                            // xlNoChange keeps the workbook's access mode as it was.
                            Workbook.SaveAs(tempPath, format, AccessMode: Excel.XlSaveAsAccessMode.xlNoChange);
                        }
                        else if (Mailitem != null && SkipAttachments && MailFromExport)
                        {
                            // Works on a copy, so the mail the user has open keeps its attachments
                            // and body.
                            Outlook.MailItem temp = Mailitem.Copy() as Outlook.MailItem;
                            // Opens the table that the loop fills with one row per attachment; the
                            // closing tag is added after the loop.
                            temp.HTMLBody = temp.HTMLBody + @" <table id=""wctAttachmentsTable"">";


                            // Outlook's attachment collection is 1-based, and Remove(i) shifts
                            // later items down, so counting down from Count keeps every index
                            // still to be visited valid.
                            for (int i = temp.Attachments.Count; i > 0; i--)
                            {
                                // Expects the display name to end in "_<guid>.<ext>": the text
                                // after the last underscore and before the last dot is parsed as a
                                // GUID. A name without that shape makes Substring or Guid.Parse
                                // throw, and the catch below turns that into a temp-file error.
                                string attachmentGuids = temp.Attachments[i].DisplayName.Split('_').Last();
                                Guid attachmentDocumentGuid = Guid.Parse(attachmentGuids.Substring(0, attachmentGuids.LastIndexOf('.')));
                                // Each row carries the attachment's GUID in its value attribute
                                // and shows the attachment's file name.
                                temp.HTMLBody += string.Format(@"<tr  value=""{0}""><div value=""0/null/null/null"" ><td>{1}</td></div></tr>",
                                    attachmentDocumentGuid,
                                    temp.Attachments[i].FileName);
                                temp.Attachments.Remove(i);
                            }
                            temp.HTMLBody = temp.HTMLBody + "</table>";
                            // The changed copy is written to the temp path as a .msg file; that
                            // file is what gets uploaded, and the copy itself is then saved and
                            // deleted.
                            temp.SaveAs(tempPath, Outlook.OlSaveAsType.olMSG);
                            temp.Save();
                            temp.Delete();
                        }
                        else
                        {
                            // The plain case: the mail is written unchanged as a .msg file to the
                            // temp path.
                            Mailitem.SaveAs(tempPath, Outlook.OlSaveAsType.olMSG);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // this exception is generated in process when aborting the thread 
                        // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                    }
                    catch (Exception ex)
                    {
                        // A temp-file failure is logged and reported through onFinished, which
                        // shows the close button. Setting errorSavingFile makes the code skip
                        // every upload step below.
                        Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorSavingTempFile, ex);

                        Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            onFinished,
                            Properties.Resources.SaveMail_ErrorSavingTempFile,
                            true);

                        errorSavingFile = Properties.Resources.SaveMail_ErrorSavingTempFile;
                        DeleteTempFile(tempPath);
                    }

                    // Cleared so that a failure before the first destination logs no stale path
                    // from an earlier run.
                    dossierUri = null;
                    if (errorSavingFile == null)
                    {
                        if (Mailitem != null ||
                            ActiveDocument != null ||
                            Workbook != null)
                        {
                            // These are shared by all destinations of one run: sender and receiver
                            // are looked up only while they are still null, and the document
                            // number is fetched only while it is empty.
                            bool hasUniqueKey = false;
                            Dictionary<string, object> wccSender = null;
                            Dictionary<string, object> wccReceiver = null;
                            string docNumber = string.Empty;

                            string base64attachment;
                            // Reads the whole temp file into memory. FileShare.ReadWrite lets the
                            // open succeed even if another handle still has the file open for
                            // writing.
                            using (System.IO.FileStream fs = System.IO.File.Open(tempPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            {
                                byte[] byteArray = new byte[fs.Length];
                                fs.Read(byteArray, 0, (int)fs.Length);
                                // Base64 text goes to Utils.SaveFile; every 3 bytes become 4
                                // characters, so a 300-byte file becomes a 400-character string.
                                base64attachment = Convert.ToBase64String(byteArray);
                            }
                            // The temp file is removed as soon as its content is in memory; every
                            // destination uploads that same string.
                            DeleteTempFile(tempPath);

                            // A new list for each run, so saveResults describes only this save.
                            saveResults = new List<SaveResult>();
                            // The suffix is always added to this unchanged base, so it never
                            // builds up; "Offer.msg" saved to a relation dossier whose party
                            // number is 1042 becomes "Offer_1042.msg", and other destinations keep
                            // "Offer.msg".
                            string baseFileName = FileName;
                            // Keeps the first non-null error in destination order, because
                            // errorSavingFile is reset for each destination.
                            string firstError = null;
                            foreach (var dossierDetail in this.SaveDestinations)
                            {
                                dossierName = dossierDetail.Name;
                                dossierUri = dossierDetail.Path;
                                var libraryId = dossierDetail.DocumentLibraryId;

                                // The code treats Guid.Empty as "no party", and then the file name
                                // gets no suffix.
                                Guid partyId = Utils.LoadPartyIdFromDossier(dossierDetail.DossierId, SiteCollectionUrl);
                                string fileWithPartyNumber = baseFileName;

                                // Always make sure filename contains unique party number (very important)
                                try
                                {
                                        if (dossierDetail.IsRelationDossier && !partyId.Equals(Guid.Empty))
                                        {
                                            Dictionary<string, object> wccParty = Utils.LoadParty(partyId, this.SiteCollectionUrl);
                                            if (wccParty != null)
                                            {
                                                // The "Number" entry is unboxed with a cast; a
                                                // missing or non-integer value throws, and the catch
                                                // below marks this destination as failed.
                                                Int32 partyNumber = (int)wccParty["Number"];
                                                if (Properties.Settings.Default.AddRelationNumberSuffixWhenSaving)
                                                {
                                                    string fileName = System.IO.Path.GetFileNameWithoutExtension(baseFileName);
                                                    string extension = System.IO.Path.GetExtension(baseFileName);

                                                    fileWithPartyNumber = string.Format("{0}_{1}{2}", fileName, partyNumber.ToString(), extension);
                                                }
                                            }

                                        }

                                        // Word and Excel saves are stamped with the current time.
                                        // Mails use SentOn when they were sent and ReceivedTime
                                        // otherwise.
                                        DateTime sentOnDateTime = DateTime.Now;
                                        if (Mailitem != null)
                                        {
                                            sentOnDateTime = Mailitem.Sent ? Mailitem.SentOn : Mailitem.ReceivedTime;
                                        }

                                        Utils.SaveFile(SiteCollectionUrl, dossierUri, fileWithPartyNumber, base64attachment, libraryId, (System.Net.NetworkCredential)Credentials, AuthCookie, sentOnDateTime);

                                    // Cleared after a successful upload, so this destination's
                                    // result depends only on its own steps.
                                    errorSavingFile = null;
                                }
                                catch (ThreadAbortException ex)
                                {
                                    // this exception is generated in process when aborting the thread 
                                    // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                                }
                                catch (Exception ex)
                                {
                                    // A service fault whose detail type contains "System.IO" (for
                                    // example "System.IO.PathTooLongException") shows the server's
                                    // own message to the user; every other failure shows the
                                    // generic upload error.
                                    if (ex is FaultException<ExceptionDetail> &&
                                        (((FaultException<ExceptionDetail>)ex).Detail.Type == "System.IO.IOException" ||
                                        ((FaultException<ExceptionDetail>)ex).Detail.Type.Contains("System.IO")))
                                    {
                                        Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + (ex as FaultException<ExceptionDetail>).Detail.Message, ex);
                                        Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, (ex as FaultException<ExceptionDetail>).Detail.Message + ": " + dossierName, true);
                                        errorSavingFile = (ex as FaultException<ExceptionDetail>).Detail.Message;
                                    }
                                    else
                                    {
                                        Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorSavingMasterFile, ex);
                                        Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSavingMasterFile + ": " + dossierName, true);
                                        errorSavingFile = Properties.Resources.SaveMail_ErrorSavingMasterFile;
                                    }
                                }

                                // One result per destination, added even when the upload failed.
                                SaveResult saveResult = new SaveResult() { DossierDetail = dossierDetail };

                                // Reflects only the upload. Later property or document-number
                                // failures change SaveError but leave SaveSuceeded true.
                                saveResult.SaveSuceeded = errorSavingFile == null;

                                // Property and document-number steps run only for mails, and only
                                // after the upload worked.
                                if (errorSavingFile == null && Mailitem != null)
                                {
                                    // One client per destination, disposed when the using block
                                    // ends.
                                    using (Welrero.CommunicationCentre.WebClients.WebClient wcClient = new Welrero.CommunicationCentre.WebClients.WebClient(this.SiteCollectionUrl))
                                    {
                                        Dictionary<string, bool> wccProperties = null;

                                        try
                                        {
                                            // The returned flags must hold the keys "Sender" and
                                            // "Receiver", because DetermineSender and
                                            // DetermineReceiver index them directly; a missing key
                                            // throws inside the next try block.
                                            wccProperties = wcClient.DocumentManagementService.GetWccPropertiesForList(this.SiteCollectionUrl, dossierUri);
                                        }
                                        catch (ThreadAbortException ex)
                                        {
                                          // this exception is generated in process when aborting the thread 
                                          // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossiers: " + Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver, ex);
                                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorGettingWccPropertiesForList + ": " + dossierName, true);
                                            errorSavingFile = Properties.Resources.SaveMail_ErrorGettingWccPropertiesForList;
                                        }

                                        if (errorSavingFile == null)
                                        {
                                            try
                                            {
                                                Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_setSenderAndDirection + ": " + dossierName, false);

                                                // Local to each destination, so it caches only
                                                // within one pass; it helps when sender and receiver
                                                // share an address. Because a null sender or
                                                // receiver is looked up again, a first list whose
                                                // flag is false causes a new lookup at the next
                                                // destination.
                                                Dictionary<string, Dictionary<string, object>> fetchedWccParties = new Dictionary<string, Dictionary<string, object>>();

                                                if (wccSender == null)
                                                {
                                                    wccSender = DetermineSender(wccProperties, fetchedWccParties);
                                                }

                                                if (wccReceiver == null)
                                                {
                                                    wccReceiver = DetermineReceiver(wccProperties, fetchedWccParties);
                                                 }

                                                // The mail counts as having a unique key when the
                                                // user property "uniqueKey" exists, whatever its
                                                // value.
                                                hasUniqueKey = Mailitem.UserProperties["uniqueKey"] != null;

                                                bool isMultipleReceivers = Mailitem.Recipients.Count > 1;
                                                // Writes sender, receiver and flags onto the
                                                // uploaded list item, found by dossier path, file
                                                // name and library id. The literal true takes the
                                                // place where SaveAttachmentsToDossiers passes
                                                // isAttachmentMail.
                                                wcClient.DocumentManagementService.SetWccPropertiesOnListItem(wccSender, wccReceiver, isMultipleReceivers, hasUniqueKey, dossierUri, SiteCollectionUrl, fileWithPartyNumber, dossierName, libraryId, true, (Credentials as System.Net.NetworkCredential).UserName);

                                                errorSavingFile = null;
                                            }
                                            catch (ThreadAbortException ex1)
                                            {
                                                // this exception is generated in process when aborting the thread 
                                                // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                                            }
                                            catch (Exception ex)
                                            {
                                                Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver, ex);
                                                Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver + ": " + dossierName, true);
                                                errorSavingFile = Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver;
                                            }
                                        }

                                        // Runs even when the property step failed, since it checks
                                        // only AttachDocNumber. The number is fetched at the first
                                        // destination that returns one, and
                                        // AddDocnumberToMailSubject is then called with that same
                                        // number for each later destination.
                                        if (AttachDocNumber)
                                        {
                                            // get docnumber for filename
                                            try
                                            {
                                                Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_getdocnumber + ": " + dossierName, false);
                                                if (string.IsNullOrEmpty(docNumber))
                                                {
                                                    docNumber = wcClient.DocumentManagementService.GetDocNumberFromFile(dossierUri, SiteCollectionUrl, fileWithPartyNumber, dossierName, libraryId);
                                                }

                                                if (!string.IsNullOrEmpty(docNumber))
                                                {
                                                    MailUtils.AddDocnumberToMailSubject(Mailitem, docNumber);
                                                }
                                            }
                                            catch (ThreadAbortException)
                                            {
                                                // this exception is generated in process when aborting the thread 
                                                // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                                            }
                                            catch (Exception ex1)
                                            {
                                                Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveFileToDossier: " + Properties.Resources.SaveMail_ErrorSettingDocumentNumber, ex1);
                                                Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSettingDocumentNumber + ": " + dossierName, true);
                                                errorSavingFile = Properties.Resources.SaveMail_ErrorSettingDocumentNumber;
                                            }
                                        }

                                    }
                                }

                                // Holds the last error for this destination, which may come from
                                // the property or document-number step and not from the upload.
                                saveResult.SaveError = errorSavingFile;
                                saveResult.PartyId = partyId;
                                saveResult.FileName = fileWithPartyNumber;
                                saveResults.Add(saveResult);

                                if (firstError == null)
                                {
                                    firstError = errorSavingFile;
                                }
                            }
                            // Null only when every destination passed every step; an empty
                            // SaveDestinations list also leaves it null, and that counts as
                            // success.
                            errorSavingFile = firstError;
                        }
                    }

                    // The success message depends on the item type, checked in mail, document,
                    // workbook order.
                    if (errorSavingFile == null)
                    {
                        if (Mailitem != null)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, Properties.Resources.savemailPF_savemail_Done_Mail, false);
                        }
                        else if (ActiveDocument != null)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, Properties.Resources.savemailPF_savemail_Done_Word, false);
                        }
                        else if (Workbook != null)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, Properties.Resources.savemailPF_savemail_Done_Excel, false);
                        }
                    }
                    else
                    {
                        // The failure details are already in the status list, so onFinished gets
                        // an empty message and only shows the close button.
                        Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, string.Empty, true);
                    }
                }
                catch (ThreadAbortException)
                {
                    // this exception is generated in process when aborting the thread 
                    // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                }
                catch (Exception ex)
                {
                    // Catches anything the inner blocks let through, such as a null
                    // SaveDestinations. The user sees the exception message, and the log records
                    // the last dossier path and name that were tried.
                    Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, ex.Message, true);
                    string mailinfo = string.Format("dossierUri:{0}; dossierName:{1}-exception{2}", dossierUri, dossierName, ex.Message);
                    Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.SaveMail", "SaveFileToDossier:" + mailinfo, ex);
                }
            });

            // A foreground thread, since IsBackground is not set, so it keeps the process running
            // until it ends or AbortThreads stops it.
            saveThread = new Thread(saveThreadStart);
            saveThread.Start();
        }

        /// <summary>
        /// Saves each entry of ItemsSaveAction, either an Outlook attachment or an attached mail,
        /// to every destination. Unlike SaveFileToDossiers, one item that fails is skipped and the
        /// run goes on. Errors from all items and destinations are joined into one string that
        /// decides the final result, and failed relation dossiers add their party GUID to
        /// failedPartyGuids.
        /// </summary>
        private void SaveAttachmentsToDossiers()
        {
            // Declared outside the thread so the outer catch can name the attachment being worked
            // on when the failure happened.
            Pair<Outlook.Attachment, string> selectedAttachment = null;
            Pair<Outlook.MailItem, string> attachedMail = null;

            Action<string, string, bool> onProgress = (title, msg, errorOccurred) =>
            {
                SetProgress(title, msg, errorOccurred);
            };

            // Same completion logic as in SaveFileToDossiers; it may also be called in the middle
            // of the loop when one item's temp file fails.
            Action<string, bool> onFinished = (msg, Error) =>
            {
                progressBar.Visibility = Visibility.Collapsed;
                progressLabel.Visibility = Visibility.Collapsed;

                SetProgress("", msg, Error);
                if (!Error)
                {
                    if (RegisterDistribution)
                    {
                        SaveDistribution();
                    }
                    Navigate();

                    Window.GetWindow(this).DialogResult = true;
                    Window.GetWindow(this).Close();
                }
                else
                {
                    finishButton.Visibility = Visibility.Visible;
                }
            };

            progressBar.Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Visible;

            string dossierName = "";
            // Emptied so failedPartyGuids lists only the failures of this run.
            failedPartyGuids = string.Empty;

            ThreadStart saveThreadStart = new ThreadStart(() =>
            {
                try
                {
                    //Save attachment to temp folder
                    string errorSavingFile = null;
                    Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_lookingUpDossiers, false);

                    dossierUri = null;
                    // Shows "-" in messages until the first item sets a real file name.
                    string fileName = "-";
                    // Every error is appended here; appending a null string adds nothing, so the
                    // string stays empty exactly when no step failed.
                    string saveResultMessage = "";
                    // Shared by all items and destinations of the run, so each e-mail address is
                    // looked up only once, even when the lookup returned null.
                    Dictionary<string, Dictionary<string, object>> fetchedWccParties = new Dictionary<string, Dictionary<string, object>>();
                    for (int counter = 0; counter < ItemsSaveAction.Count; counter++)
                    {
                        Outlook.MailItem mailItem = null;
                        // Each item gets its own temp file, which is deleted right after it has
                        // been read.
                        string tempPath = System.IO.Path.GetTempFileName();
                        bool isAttachmentMail = false;

                        try
                        {
                            // The "as" casts tell the two entry kinds apart: an attachment pair
                            // first, then a mail pair. For a mail pair selectedAttachment stays
                            // null.
                            selectedAttachment = ItemsSaveAction[counter] as Pair<Outlook.Attachment, string>;

                            if (selectedAttachment == null)
                            {
                                attachedMail = ItemsSaveAction[counter] as Pair<Outlook.MailItem, string>;

                                if (attachedMail != null)
                                {
                                    mailItem = attachedMail.First;
                                    fileName = attachedMail.Second;
                                    // The attached mail is written as a .msg file and later
                                    // uploaded under the name from the pair.
                                    mailItem.SaveAs(tempPath, Outlook.OlSaveAsType.olMSG);
                                }
                                // Set for mail pairs and for entries of neither kind; it is later
                                // passed to SetWccPropertiesOnListItem.
                                isAttachmentMail = true;
                            }
                            else
                            {
                                Outlook.Attachment attachment = selectedAttachment.First;
                                fileName = selectedAttachment.Second;

                                // The attachment's bytes are written straight to the temp path.
                                attachment.SaveAsFile(tempPath);

                                // For a plain attachment, the page's mail supplies the sent date
                                // and the properties.
                                mailItem = Mailitem;
                                isAttachmentMail = false;
                            }

                        }
                        catch (ThreadAbortException ex)
                        {
                           // this exception is generated in process when aborting the thread 
                           // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                        }
                        catch (Exception ex)
                        {
                            // A failed temp file is logged, reported through onFinished, added to
                            // the error string and its file deleted; continue then moves to the
                            // next item, so the other items are still saved.
                            Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveAttachmentsToDossier: " + Properties.Resources.SaveMail_ErrorSavingTempFile,
                                ex);

                            Dispatcher.Invoke(
                                DispatcherPriority.Normal,
                                onFinished,
                                Properties.Resources.SaveMail_ErrorSavingTempFile,
                                true);

                            errorSavingFile = Properties.Resources.SaveMail_ErrorSavingTempFile;
                            saveResultMessage += errorSavingFile;
                            DeleteTempFile(tempPath);
                            continue;
                        }

                        // Reset for each item, so sender, receiver and document number are looked
                        // up again for every item; the party cache above still saves repeat
                        // lookups.
                        bool hasUniqueKey = false;

                        Dictionary<string, object> wccSender = null;
                        Dictionary<string, object> wccReceiver = null;
                        string docnumber = string.Empty;

                        string base64attachment;
                        using (System.IO.FileStream fs = System.IO.File.Open(tempPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {
                            byte[] byteArray = new byte[fs.Length];
                            fs.Read(byteArray, 0, (int)fs.Length);
                            base64attachment = Convert.ToBase64String(byteArray);
                        }
                        DeleteTempFile(tempPath);

                        // Each item is uploaded to every destination in turn.
                        foreach (var dossierDetail in this.SaveDestinations)
                        {
                            dossierName = dossierDetail.Name;
                            dossierUri = dossierDetail.Path;
                            var libraryId = dossierDetail.DocumentLibraryId;

                            Guid partyId = Utils.LoadPartyIdFromDossier(dossierDetail.DossierId, SiteCollectionUrl);

                            // The dossier and file text is passed as both title and message, so it
                            // updates the label and is also added to the status list.
                            string msg = string.Format(Properties.Resources.savemailPF_savemail_Dossier, dossierName, fileName);
                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, msg, msg, false);

                            string fileWithPartyNumber = fileName;
                            try
                            {
                                // Always make sure filename contains unique party number (very important)
                                if (dossierDetail.IsRelationDossier && !partyId.Equals(Guid.Empty))
                                {
                                    Dictionary<string, object> wccParty = Utils.LoadParty(partyId, this.SiteCollectionUrl);
                                    if (wccParty != null)
                                    {
                                        int partyNumber = (int)wccParty["Number"];
                                        if (Properties.Settings.Default.AddRelationNumberSuffixWhenSaving)
                                        {
                                            string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(fileName);
                                            string extension = System.IO.Path.GetExtension(fileName);

                                            fileWithPartyNumber = string.Format("{0}_{1}{2}", fileNameOnly, partyNumber.ToString(), extension);
                                        }
                                    }
                                }

                                // The item's own mail gives the date: sent time for sent mails,
                                // received time otherwise.
                                DateTime sentOnDateTime = mailItem.Sent ? mailItem.SentOn : mailItem.ReceivedTime;

                                Utils.SaveFile(SiteCollectionUrl, dossierUri, fileWithPartyNumber, base64attachment, libraryId, (System.Net.NetworkCredential)Credentials, AuthCookie, sentOnDateTime);

                                errorSavingFile = null;
                            }
                            catch (ThreadAbortException ex)
                            {
                                // this exception is generated in process when aborting the thread 
                                // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                            }
                            catch (Exception ex)
                            {
                                Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveAttachmentsToDossier: " + Properties.Resources.SaveMail_ErrorSavingMasterFile, ex);
                                Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSavingMasterFile + ": " + dossierName, true);
                                errorSavingFile = Properties.Resources.SaveMail_ErrorSavingMasterFile;
                            }

                            // Library properties and the document number follow only after a
                            // successful upload.
                            if (errorSavingFile == null)
                            {
                                using (WebClient wcClient = new WebClient(this.SiteCollectionUrl))
                                {
                                    Dictionary<string, bool> wccProperties = null;

                                    try
                                    {
                                        wccProperties = wcClient.DocumentManagementService.GetWccPropertiesForList(this.SiteCollectionUrl, dossierUri);
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        // this exception is generated in process when aborting the thread 
                                        // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveAttachmentsToDossier: " + Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver, ex);
                                        Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorGettingWccPropertiesForList + ": " + dossierName, true);
                                        errorSavingFile = Properties.Resources.SaveMail_ErrorGettingWccPropertiesForList;
                                    }

                                    // DetermineSender and DetermineReceiver read the page's
                                    // Mailitem, not this item's mailItem, so an attached mail gets
                                    // the parties of the outer mail, while hasUniqueKey and the
                                    // recipient count come from mailItem.
                                    if (errorSavingFile == null && mailItem != null)
                                    {
                                        try
                                        {
                                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_setSenderAndDirection + ": " + dossierName, false);

                                            if (wccSender == null)
                                            {
                                                wccSender = DetermineSender(wccProperties, fetchedWccParties);
                                            }

                                            if (wccReceiver == null)
                                            {
                                                wccReceiver = DetermineReceiver(wccProperties, fetchedWccParties);
                                            }

                                            hasUniqueKey = mailItem.UserProperties["uniqueKey"] != null;
                                            bool isMultipleReceivers = mailItem.Recipients.Count > 1;

                                            // isAttachmentMail takes the place where
                                            // SaveFileToDossiers passes true.
                                            wcClient.DocumentManagementService.SetWccPropertiesOnListItem(wccSender, wccReceiver, isMultipleReceivers, hasUniqueKey, dossierUri, SiteCollectionUrl, fileWithPartyNumber, dossierName, libraryId, isAttachmentMail, (Credentials as System.Net.NetworkCredential).UserName);
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            // this exception is generated in process when aborting the thread 
                                            // Since this exception is outside our control we will catch and eat it to prevent stacktrace display on user PC
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveAttachmentsToDossier: " + Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver, ex);
                                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver + ": " + dossierName, true);
                                            errorSavingFile = Properties.Resources.SaveMail_ErrorSettingSenderAndReceiver;
                                        }
                                    }


                                    if (AttachDocNumber)
                                    {
                                        // get docnumber for filename
                                        try
                                        {
                                            // Only runs when AttachDocNumber is true, which the
                                            // Loaded handler turns off before this method is
                                            // called.
                                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.savemailPF_status_getdocnumber + ": " + dossierName, false);

                                            if (string.IsNullOrEmpty(docnumber))
                                            {
                                                docnumber = wcClient.DocumentManagementService.GetDocNumberFromFile(dossierUri, SiteCollectionUrl, fileWithPartyNumber, dossierName, libraryId);
                                            }

                                            if (!string.IsNullOrEmpty(docnumber))
                                            {
                                                MailUtils.AddDocnumberToMailSubject(Mailitem, docnumber);
                                            }
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            // this exception is generated in process when aborting the thread 
                                            // Since this exception is outside our control we will catch and eat it to prevent stacktrace display on user PC
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.LogMessage(this.SiteCollectionUrl, "", "SaveMail", "SaveAttachmentsToDossier: " + Properties.Resources.SaveMail_ErrorSettingDocumentNumber, ex);
                                            Dispatcher.Invoke(DispatcherPriority.Normal, onProgress, null, Properties.Resources.SaveMail_ErrorSettingDocumentNumber + ": " + dossierName, true);
                                            errorSavingFile = Properties.Resources.SaveMail_ErrorSettingDocumentNumber;
                                        }
                                    }
                                }
                                // Appends whatever error the property or number steps left; a null
                                // leaves the string unchanged.
                                saveResultMessage += errorSavingFile;
                            }
                            else
                            {
                                // Only for relation dossiers: the dossier is looked up again, and
                                // its associated party GUID, when not empty, goes into
                                // failedPartyGuids.
                                if (dossierDetail.IsRelationDossier)
                                {
                                    using (WebClient wcClient = new WebClient(this.SiteCollectionUrl))
                                    {
                                        Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Dossier affectedDossier = wcClient.DocumentManagementService.GetDossierById(dossierDetail.DossierId);
                                        if (affectedDossier.AssociatedPartyId != Guid.Empty)
                                        {
                                            failedPartyGuids += string.Concat("#", affectedDossier.AssociatedPartyId.ToString(), ";");
                                        }
                                    }
                                }
                                saveResultMessage += errorSavingFile;
                            }
                        }
                    }
                    // Success only when no item and no destination reported an error.
                    if (saveResultMessage == string.Empty)
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, Properties.Resources.savemailPF_saveAttachments_Done, false);
                    }
                    else
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, string.Empty, true);
                    }
                }
                catch (ThreadAbortException)
                {
                    // this exception is generated in process when aborting the thread 
                    // Since this exception is outside our control we will catch and eat it to prevent stacktrace disply on user PC
                }
                catch (Exception ex)
                {
                    // Ends the run for any unhandled exception. The log adds the last dossier and,
                    // when the current entry is an attachment, its file name.
                    Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, ex.Message, true);

                    string mailinfo = string.Format("dossierUri:{0}; dossierName:{1}",
                        dossierUri, dossierName);
                    if (selectedAttachment != null)
                    {
                        mailinfo = string.Format("{0},attachment:{1}", mailinfo, selectedAttachment.Second);
                    }
                    else
                    {
                        mailinfo += ",attachment: not yet selected";
                    }
                    mailinfo = string.Format("{0}-exception{1}", mailinfo, ex.Message);
                    Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.SaveMail", "SaveAttachmentsToDossiers:" + mailinfo, ex);
                }
            });

            saveThread = new Thread(saveThreadStart);
            saveThread.Start();
        }
        
        /// <summary>
        /// Maps Extension to the save format: a Word WdSaveFormat when a document is set, otherwise
        /// an Excel XlFileFormat when a workbook is set, otherwise null. The string switch is
        /// case-sensitive, so "DOCX" or a null Extension falls to the default.
        /// </summary>
        private Object DetermineFormat()
        {
            Object format = null;

            if (ActiveDocument != null)
            {
                switch (Extension)
                {
                    case "docx":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument;
                        break;
                    case "txt":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatText;
                        break;
                    case "html":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatHTML;
                        break;
                    case "xml":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXML;
                        break;
                    case "pdf":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF;
                        break;
                    case "rtf":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF;
                        break;
                    case "dotx":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLTemplate;
                        break;
                    case "dot":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatTemplate;
                        break;
                    // The value "myhtml" selects the web-archive format.
                    case "myhtml":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatWebArchive;
                        break;
                    case "xps":
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXPS;
                        break;
                    default:
                        // Any extension not listed, including a null one, selects
                        // wdFormatDocument.
                        format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocument;
                        break;
                }
            }
            else if (Workbook != null)
            {
                switch (Extension)
                {
                    case "xlsx":
                        format = Excel.XlFileFormat.xlOpenXMLWorkbook;
                        break;
                    case "xls":
                        format = Excel.XlFileFormat.xlWorkbookNormal;
                        break;
                    case "txt":
                        format = Excel.XlFileFormat.xlTextWindows;
                        break;
                    case "csv":
                        format = Excel.XlFileFormat.xlCSV;
                        break;
                    default:
                        // Any workbook extension not listed saves as an Open XML workbook, the
                        // same as "xlsx".
                        format = Excel.XlFileFormat.xlOpenXMLWorkbook;
                        break;
                }
            }

            return format;
        }

        /// <summary>
        /// Determines the receiver for a document
        /// </summary>
        /// <param name="propertiesInList">The properties of the library where the document will be stored</param>
        /// <returns></returns>
        private Dictionary<string, object> DetermineReceiver(Dictionary<string, bool> propertiesInList, Dictionary<string, Dictionary<string, object>> fetchedWccParties)
        {
            Dictionary<string, object> result = null;

          
            if (Mailitem != null)
            {
                bool isMultipleReceivers = Mailitem.Recipients.Count > 1;

              
                if (Mailitem.UserProperties["uniqueKey"] != null)
                {
                    // With isMultipleReceivers false and Count greater than zero, there is exactly
                    // one recipient; Outlook collections start at index 1.
                    if (!isMultipleReceivers && Mailitem.Recipients.Count > 0 && Mailitem.Recipients[1] != null)
                    {
                        Outlook.Recipient receiver = Mailitem.Recipients[1];

                        if (!receiver.Resolved)
                        {
                            receiver.Resolve();
                        }

                        var EmailAddress = receiver.AddressEntry.GetExchangeUser();

                        var receiverMailAddress = MailUtils.DetermineEmailAddressFromAddressEntry(receiver.AddressEntry);
                        if (string.IsNullOrEmpty(receiverMailAddress))
                        {
                            receiverMailAddress = receiver.Address;
                        }
                        // The indexer throws if "Receiver" is missing from the flags;
                        // SaveFileToDossiers and SaveAttachmentsToDossiers catch that as a sender
                        // and receiver error.
                        if (propertiesInList["Receiver"]) {
                            if (!fetchedWccParties.ContainsKey(receiverMailAddress))
                            {
                                // The result, null or not, is cached under the address, so
                                // ContainsKey stops a second lookup for the same address.
                                var wccReceiver = Utils.GetWccPartyBasedOnEmailAdress(receiverMailAddress, AdministrationIdToFilter, SiteCollectionUrl, this.Dispatcher);
                                fetchedWccParties.Add(receiverMailAddress, wccReceiver);
                            }

                            result = fetchedWccParties[receiverMailAddress];
                        }
                    }
                } 
                else if (!isMultipleReceivers && Mailitem.Recipients.Count > 0 && Mailitem.Recipients[1] != null)
                {
                   Outlook.Recipient  receiver = Mailitem.Recipients[1];

                    if (!receiver.Resolved)
                    {
                        receiver.Resolve();
                    }

                    var receiverMailAddress = MailUtils.DetermineEmailAddressFromAddressEntry(receiver.AddressEntry);
                    if (string.IsNullOrEmpty(receiverMailAddress))
                    {
                        receiverMailAddress = receiver.Address;
                    }
                    if (propertiesInList["Receiver"])
                    {
                        if (!fetchedWccParties.ContainsKey(receiverMailAddress))
                        {
                            var wccReceiver = Utils.GetWccPartyBasedOnEmailAdress(receiverMailAddress, AdministrationIdToFilter, SiteCollectionUrl, this.Dispatcher);
                            fetchedWccParties.Add(receiverMailAddress, wccReceiver);
                        }

                        result = fetchedWccParties[receiverMailAddress];
                    }
                }
            }

            return result;


        }

        /// <summary>
        /// Determines the sender for a document
        /// </summary>
        /// <param name="propertiesInList">The properties of the library where the document will be stored</param>
        /// <returns></returns>
        private Dictionary<string, object> DetermineSender(Dictionary<string, bool> propertiesInList, Dictionary<string, Dictionary<string, object>> fetchedWccParties)
        {
            Dictionary<string, object> result = null;
            
            if (Mailitem != null)
            {
                String emailAddress = string.Empty;
                int reciverCount = Mailitem.Recipients.Count;

                if (Mailitem.UserProperties["uniqueKey"] != null)
                {
                    emailAddress = Mailitem.SenderEmailAddress;
                    if (propertiesInList["Sender"])
                        {
                            if (!fetchedWccParties.ContainsKey(emailAddress))
                            {
                                Dictionary<string, object> wccSender = Utils.GetWccPartyBasedOnEmailAdress(emailAddress, AdministrationIdToFilter, SiteCollectionUrl, this.Dispatcher);
                                fetchedWccParties.Add(emailAddress, wccSender);
                            }

                            result = fetchedWccParties[emailAddress];
                        }
                }
                else
                { 
                    // emailAddress is still empty at this point, so this block always runs in this
                    // branch.
                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        // ToLower makes the test accept "EX" as well as "ex".
                        if (Mailitem.SenderEmailType.ToLower() == "ex")
                        {
                            // The reply's first recipient is taken as the sender's address entry,
                            // MailUtils reads the address from it, and the reply is then deleted.
                            Outlook.MailItem replyMail = Mailitem.Reply();
                            emailAddress = MailUtils.DetermineEmailAddressFromAddressEntry(replyMail.Recipients[1].AddressEntry);
                            replyMail.Delete();
                        }
                        else
                        {
                            emailAddress = Mailitem.SenderEmailAddress;
                        }
                    }

                        // Same caching as the other branch: the first lookup for an address is
                        // stored, even when it returns null, and reused.
                        if (propertiesInList["Sender"])
                        {
                    if (!fetchedWccParties.ContainsKey(emailAddress))
                    {
                                Dictionary<string, object> wccSender = Utils.GetWccPartyBasedOnEmailAdress(emailAddress, AdministrationIdToFilter, SiteCollectionUrl, this.Dispatcher);
                        fetchedWccParties.Add(emailAddress, wccSender);
                    }

                            result = fetchedWccParties[emailAddress];
                        }
                }
            }

            return result;
        }


        /// <summary>
        /// Turns a Word save format back into an extension with a leading dot. Several formats
        /// share one extension, for example all five text variants give ".txt", and any format not
        /// listed throws.
        /// </summary>
        private string GetExtensionForFormat(Word.WdSaveFormat format)
        {
            switch (format)
            {
                case Word.WdSaveFormat.wdFormatDocument:
                case Word.WdSaveFormat.wdFormatXMLDocument:
                case Word.WdSaveFormat.wdFormatXMLDocumentMacroEnabled:
                case Word.WdSaveFormat.wdFormatDocumentDefault:
                    {
                        return ".docx";
                    }
                case Word.WdSaveFormat.wdFormatText:
                case Word.WdSaveFormat.wdFormatTextLineBreaks:
                case Word.WdSaveFormat.wdFormatDOSText:
                case Word.WdSaveFormat.wdFormatDOSTextLineBreaks:
                case Word.WdSaveFormat.wdFormatUnicodeText:
                    {
                        return ".txt";
                    }
                case Word.WdSaveFormat.wdFormatHTML:
                case Word.WdSaveFormat.wdFormatFilteredHTML:
                    {
                        return ".html";
                    }
                case Word.WdSaveFormat.wdFormatXML:
                case Word.WdSaveFormat.wdFormatFlatXML:
                case Word.WdSaveFormat.wdFormatFlatXMLMacroEnabled:
                case Word.WdSaveFormat.wdFormatFlatXMLTemplate:
                case Word.WdSaveFormat.wdFormatFlatXMLTemplateMacroEnabled:
                    {
                        return ".xml";
                    }
                case Word.WdSaveFormat.wdFormatPDF:
                    {
                        return ".pdf";
                    }
                case Word.WdSaveFormat.wdFormatRTF:
                    {
                        return ".rtf";
                    }
                case Word.WdSaveFormat.wdFormatXMLTemplate:
                case Word.WdSaveFormat.wdFormatXMLTemplateMacroEnabled:
                    {
                        return ".dotx";
                    }
                case Word.WdSaveFormat.wdFormatTemplate:
                    {
                        return ".dot";
                    }
                case Word.WdSaveFormat.wdFormatWebArchive:
                    {
                        return ".mhtml";
                    }
                case Word.WdSaveFormat.wdFormatXPS:
                    {
                        return ".xps";
                    }
                default:
                    {
                        throw new Exception("WdSaveFormat value '"+format.ToString()+"' is not supported");
                    }
            }
        }

        /// <summary>
        /// Registers a distribution for the saved mail on a separate thread, but only when both
        /// RegisterDistribution and MailFromExport are true. onFinished calls it just before
        /// Navigate and closing the window, so the thread keeps running after the page is gone.
        /// Errors come back through the Dispatcher in a window that does not block.
        /// </summary>
        private void SaveDistribution()
        {
            Action<string, Exception> showError = (message, thrownException) =>
            {
                ExceptionWindow exWindow = new ExceptionWindow(Properties.Resources.DistributionError + ":" + message, thrownException);
                exWindow.Show();
            };

            if (RegisterDistribution && MailFromExport)
            {
                // Shows progress for the distribution step, disables the finish button and hides
                // the save status list.
                progressBar.Visibility = Visibility.Visible;
                progressLabel.Visibility = Visibility.Visible;
                progressLabel.Content = Properties.Resources.savemailPF_CreateDistribution;
                finishButton.IsEnabled = false;
                statusSaveMailTextBlock.Visibility = Visibility.Hidden;

                // Created here on the UI thread, before the worker starts, and passed to
                // MailUtils.CreateDistribution.
                CredentialsWindow credWindow = new CredentialsWindow();

                ThreadStart createDistributionThreadStart = new ThreadStart(() =>
                {
                    try
                    {

                        Uri contentLocation = null;

                        // The content location uses the subject dossier's path plus the base
                        // FileName, without any party suffix; with no subject dossier it stays
                        // null.
                        var subjectDossierDetail = this.SaveDestinations.Where(sd => sd.IsSubjectDossier == true).FirstOrDefault();
                            
                        if (subjectDossierDetail != null)
                        {
                            contentLocation = new Uri(subjectDossierDetail.Path + "/" + FileName);
                        }

                        // Passes whether any subject dossier and whether any relation dossier is
                        // among the destinations, plus saveResults and the mail's subject.
                        MailUtils.CreateDistribution(SiteCollectionUrl, SelectedPortal, DistributionListIds,
                        saveResults, this.SaveDestinations.Where(sd => sd.IsSubjectDossier == true).FirstOrDefault() != null,  
                        this.SaveDestinations.Where(sd => sd.IsRelationDossier == true).FirstOrDefault() != null, 
                            contentLocation, Mailitem.Subject, credWindow);
                        
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a path that does not form an absolute Uri, is
                        // marshalled to the UI thread and shown in a window that does not block.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showError, ex.Message, ex);
                    }
                });

                createDistributionThread = new Thread(createDistributionThreadStart);
                createDistributionThread.Start();
            }
        }

        /// <summary>
        /// Opens the saved result with the system's default handler when either navigation flag is
        /// set, always based on the first destination. With properties requested and a library id,
        /// it builds the edit-form URL of the saved item; otherwise it opens the destination path
        /// itself. A URL is launched only when it starts with SiteCollectionUrl.
        /// </summary>
        private void Navigate()
        {
            if (NavigateToDossier || NavigateToProperties)
            {
                try
                {
                    string destination = null;
                    string lookForPath = string.Empty;
                    string dossierpath = null;
                    Guid libraryid = Guid.Empty;
                    // Prefers the first save result's file name, because it carries any
                    // party-number suffix added during the save.
                    string fileName = saveResults != null && saveResults.Count > 0 ? saveResults[0].FileName : FileName;

                    if (SaveDestinations != null && SaveDestinations.Count > 0)
                    {
                        lookForPath = destination = SaveDestinations.First().Path;
                        libraryid = SaveDestinations.First().DocumentLibraryId;
                        dossierpath  = SaveDestinations.First().Dossierpath;
                    }

                    // When the library id is empty or only NavigateToDossier is set, destination
                    // stays as the dossier path and is opened as it is.
                    if (!string.IsNullOrEmpty(destination) && !libraryid.Equals(Guid.Empty) && NavigateToProperties)
                    {
                        using (WebClient wcClient = new WebClient(this.SiteCollectionUrl))
                        {
                            int itemid;
                            destination = dossierpath;
                            if (!destination.EndsWith("/"))
                            {
                                destination += "/";
                            }
                            // For a dossier path P and item id 17, the URL becomes
                            // "P/Forms/EditForm.aspx?ID=17", and then "&Source=" plus the encoded
                            // path is added.
                            destination += "Forms/EditForm.aspx?ID=";
                            itemid = wcClient.DocumentManagementService.GetItemIdFromListId(lookForPath, libraryid, fileName);

                            // -1 means the item was not found; destination becomes null and
                            // nothing is opened.
                            if (itemid != -1)
                            {
                                destination += itemid.ToString();
                                // When the library needs check-out, the file is checked out for
                                // the credential's user before its form opens.
                                if (wcClient.DocumentManagementService.CheckCheckoutRequiredItemFromList(lookForPath, libraryid))
                                {
                                    wcClient.DocumentManagementService.CheckOutFile(this.SiteCollectionUrl, lookForPath.EndsWith("/") ? lookForPath + fileName : lookForPath + "/" + fileName, (this.Credentials as System.Net.NetworkCredential).UserName);
                                }
                            }
                            else
                            {
                                destination = null;
                            }

                            if (destination != null)
                            {
                                destination = destination + "&Source=" + Utils.UrlEncodeSpecialCharacters(lookForPath);
                            }
                        }
                    }

                    if (destination != null)
                    {
                        // Only addresses under the site collection URL are handed to
                        // Process.Start.
                        if (destination.StartsWith(this.SiteCollectionUrl))
                        {
                            System.Diagnostics.Process.Start(destination);
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception win32Exception)
                {
                    // Only this one ErrorCode shows the exception dialog; every Win32Exception is
                    // logged.
                    if (win32Exception.ErrorCode == -2147467259)
                    {
                        ShowException(win32Exception.ToString(), win32Exception);
                    }
                    Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.SaveMail", "finishButton_Click-win32exception:" + win32Exception.Message, win32Exception);
                }
                catch
                (Exception exception)
                {
                    ShowException(exception.ToString(), exception);
                    Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.SaveMail", "finishButton_Click-exception:" + exception.Message, exception);
                }
            }
        }
        #endregion

        #region "Thread Management"
        /// <summary>
        /// Thread.Abort raises ThreadAbortException inside a live thread. The catch blocks in the
        /// thread bodies absorb it, so an aborted save ends without calling onFinished.
        /// </summary>
        internal void AbortThreads()
        {
            if (saveThread != null)
            {
                if (saveThread.IsAlive)
                {
                    saveThread.Abort();
                }
            }

            if(createDistributionThread != null)
            {
                if(createDistributionThread.IsAlive)
                {
                    createDistributionThread.Abort();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the whole start-up on Loaded: GUI setup, then either an immediate close for
        /// SendMail or the start of one save thread. An empty SelectedPortal is first filled from
        /// SiteCollectionUrl.
        /// </summary>
        private void SaveMail_Loaded(object sender, RoutedEventArgs e)
        {
            Action<SaveMail> initializeUiElements = p =>
            {
                p.InitGui();

                if (p.SendMail)
                {
                    Window.GetWindow(p).DialogResult = true;
                    Window.GetWindow(p).Close();
                }
                else
                {
                    if (string.IsNullOrEmpty(p.SelectedPortal))
                    {
                        p.SelectedPortal = p.SiteCollectionUrl;
                    }

                    if (p.ItemsSaveAction != null)
                    {
                        // Turned off before the attachment save starts, so that path never fetches
                        // document numbers.
                        AttachDocNumber = false;
                        p.SaveAttachmentsToDossiers();
                    }
                    else
                    {
                        p.SaveFileToDossiers();
                    }

                }
            };
            initializeUiElements(this);

        }

        /// <summary>
        /// The button is shown only after a failure, yet it closes the window with DialogResult
        /// true.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
            Window.GetWindow(this).Close();
        }
    }
}
