/*
 * Publishes the documents of a meeting group from its internal dossier to its external dossier
 * (the one the external portal shows): the user picks the group's internal dossier and documents
 * and the external dossier; each document is copied there, Word documents optionally as PDF
 * (converted by Word). A name that already exists in the external dossier is replaced only when
 * the user agrees.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using Word = Microsoft.Office.Interop.Word;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;

namespace BelreLor
{
    public partial class ManageMeetingDossiersWindow : WccWindow
    {
        /// <summary>
        /// Extensions a document needs for PDF conversion. The extension is lowered before lookup,
        /// so "Agenda.DOCX" gives ".docx" and matches. When the PDF box is checked, a document with
        /// any other extension, for example "Notes.pdf", is skipped with a message.
        /// </summary>
        private static readonly string[] wordExtensions = { ".doc", ".docx", ".docm", ".rtf" };
        /// <summary>
        /// Set by the logon thread started in the Loaded handler. onLoggedOn, the download, the
        /// upload and the error log all read UserName from it, so it must be set before any of them
        /// runs.
        /// </summary>
        private NetworkCredential credential;
        /// <summary>
        /// The dossier last chosen in the external selector. The publish button is enabled only
        /// while it is not null, so PublishButton_Click can rely on its Path and DocumentLibraryId.
        /// </summary>
        private DossierDetails externalDossier;

        public ManageMeetingDossiersWindow()
        {
            InitializeComponent();
            // The culture is set here, before the Loaded handler calls InitGui, so the labels come
            // out in the configured culture.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
        }

        public Guid AdministrationIdToFilter { get; set; }

        public string SiteCollectionUrl { get; set; }

        private void InitGui()
        {
            Title = Properties.Resources.ManageMeetingDossierWindow_Title;
            headerTitle.Text = Title;
            headerDescription.Text = Properties.Resources.ManageMeetingDossierWindow_Description;
            selectGroupLabel.Content = Properties.Resources.ManageMeetingDossiersWindow_SelectGroup;
            internalDossierLabel.Content = Properties.Resources.ManageMeetingDossiersWindow_InternalDossier;
            externalDossierLabel.Content = Properties.Resources.ManageMeetingDossiersWindow_ExternalDossier;
            pdfCheckBox.Content = Properties.Resources.ManageMeetingDossiersWindow_PdfToExternalPortal;
            publishButton.Content = Properties.Resources.ManageMeetingDossiersWindow_PublishToExternalPortal;
            closeButton.Content = Properties.Resources.CloseButton;
            internalDossierSelector.SetCulture(Properties.Settings.Default.UsedCulture);
            externalDossierSelector.SetCulture(Properties.Settings.Default.UsedCulture);
            documentSelector.SetCulture(Properties.Settings.Default.UsedCulture);
        }

        private void ManageMeetingDossiersWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();

            // onLoggedOn runs on the UI thread only after credential is set. Both dossier
            // selectors get the same settings and load themselves. The document selector only gets
            // its url and user here; it fills when a dossier is picked in the internal selector.
            Action onLoggedOn = () =>
            {
                foreach (var dossierSelector in new[] { internalDossierSelector, externalDossierSelector })
                {
                    dossierSelector.Portal = SiteCollectionUrl;
                    dossierSelector.SiteCollectionUrl = SiteCollectionUrl;
                    dossierSelector.AdministrationIdForFiltering = AdministrationIdToFilter.ToString();
                    dossierSelector.UserId = credential.UserName;
                    dossierSelector.LoadDossierSelector();
                }
                documentSelector.SiteCollectionUrl = SiteCollectionUrl;
                documentSelector.UserId = credential.UserName;
            };

            var credentialsWindow = new CredentialsWindow();
            // The logon runs on its own thread and is given the window's Dispatcher. The window
            // stays open meanwhile.
            new Thread(() =>
            {
                bool userCancelled;
                credential = CredentialsWindow.GetCredentials(SiteCollectionUrl, credentialsWindow, out userCancelled, Dispatcher);
                // If the user cancels or no credential comes back, Close runs on the UI thread
                // instead of onLoggedOn, so nothing is loaded.
                Dispatcher.Invoke(userCancelled || credential == null ? new Action(Close) : onLoggedOn);
            }).Start();
        }

        private void InternalDossierSelector_WebSelectionChanged(object sender, SiteEventArgs e)
        {
            selectedGroupLabel.Content = Properties.Resources.ManageMeetingDossiersWindow_SelectedGroup + " " + e.Path;
        }

        private void InternalDossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            // Passes the chosen internal dossier to the document selector, whose SelectedDocuments
            // the publish loop reads.
            documentSelector.SelectedDossier = e.NewDossierDetails;
        }

        private void ExternalDossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            externalDossier = e.NewDossierDetails;
            publishButton.IsEnabled = externalDossier != null;
        }

        private void PublishButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so an unset (null) state counts as no PDF.
            bool asPdf = pdfCheckBox.IsChecked == true;
            // Each click gets a new folder, for example %TEMP%\Wcc_ followed by 32 hex digits, so
            // files from different publishes cannot collide. The finally block deletes it.
            string tempDirectory = Path.Combine(Path.GetTempPath(), "Wcc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDirectory);
            // The whole publish runs on the UI thread, so the window does not respond until every
            // document is done.
            Cursor = Cursors.Wait;
            try
            {
                // A skipped document affects only itself. An exception ends the loop, but
                // documents already uploaded stay in the external dossier.
                foreach (DocumentDetails document in documentSelector.SelectedDocuments)
                {
                    // Strips any folder part from the name, so the download lands directly in the
                    // temp folder.
                    string fileName = Path.GetFileName(document.Name);
                    if (asPdf && !wordExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                    {
                        MessageBox.Show(string.Format(Properties.Resources.ManageMeetingDossiersWindow_CanOnlyConvertWordToPdfMessage, fileName), Properties.Resources.ManageMeetingDossiersWindow_CanOnlyConvertWordToPdfTitle);
                        continue;
                    }

                    string file = Path.Combine(tempDirectory, fileName);
                    new System.Net.WebClient { Credentials = credential }.DownloadFile(document.Url, file);
                    if (asPdf)
                    {
                        // After conversion, file and fileName point to the PDF beside the
                        // download, for example Agenda.docx becomes Agenda.pdf. The existence
                        // check and the upload then use the PDF's name.
                        file = ConvertToPdf(file);
                        fileName = Path.GetFileName(file);
                    }

                    // The question is asked only when the name already exists in the external
                    // dossier. Answering anything but Yes skips this document; Yes goes on to the
                    // overwriting upload.
                    if (Utils.CheckItemExistInListById(SiteCollectionUrl, externalDossier.Path, externalDossier.DocumentLibraryId, fileName) &&
                        MessageBox.Show(string.Format(Properties.Resources.ManageMeetingDossiersWindow_FileAlreadyExistsMessage, fileName), Properties.Resources.ManageMeetingDossiersWindow_FileAlreadyExistsTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        continue;
                    }

                    using (var client = new WebClient(SiteCollectionUrl, true))
                    {
                        client.DocumentManagementService.AddFileToDocumentLibraryWithOverwrite(externalDossier.Path, fileName, Utils.ConvertFileToBase64(file), credential.UserName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the user's name and then shown.
                Utils.LogMessage(SiteCollectionUrl, credential.UserName, "ManageMeetingDossiersWindow", "Publish: " + ex.Message, ex);
                ExceptionWindow.ShowException(ex.Message, ex);
            }
            finally
            {
                Cursor = null;
                // A recursive delete removes the downloads and any PDFs made from them.
                Directory.Delete(tempDirectory, true);
            }
        }

        /// <summary>
        /// Has Word save the document as PDF beside it; returns the PDF's path.
        /// </summary>
        private static string ConvertToPdf(string file)
        {
            // Word's interop methods take object parameters by ref, so each argument is first put
            // into a local of type object.
            object fileName = file;
            object pdfFileName = Path.ChangeExtension(file, ".pdf");
            object format = Word.WdSaveFormat.wdFormatPDF;
            object readOnly = true;
            object missing = Type.Missing;
            object doNotSave = Word.WdSaveOptions.wdDoNotSaveChanges;
            // Each converted document starts a new Word instance. The document is opened
            // read-only, saved as PDF, and closed without saving; then Word quits.
            Word.Application word = new Word.Application();
            Word.Document document = word.Documents.Open(ref fileName, ref missing, ref readOnly, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
            document.SaveAs(ref pdfFileName, ref format);
            document.Close(ref doNotSave);
            word.Quit(ref doNotSave);
            return (string)pdfFileName;
        }
    }
}
