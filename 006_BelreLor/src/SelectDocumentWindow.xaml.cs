/*
 * Lets the user pick documents from a document-management portal and attach them to an Outlook
 * mail item. On load, a background thread asks for credentials, fetches a site cookie and records
 * the portal in the common settings. It then returns to the UI thread to configure the party and
 * subject dossier selectors and starts a second thread that gathers the sender and recipient
 * addresses for the email combo box. Choosing an address loads that address's relation dossiers,
 * and choosing a dossier feeds the document selector. OK downloads the chosen documents into a
 * unique temp folder, attaches each one and closes the window. Worker threads hand their results
 * back through Dispatcher.Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Microsoft.Office.Interop.Outlook;

using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;

using BelreLor.Properties;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;

using Action = System.Action;
using Exception = System.Exception;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SelectDocumentWindow.xaml
    /// </summary>
    public partial class SelectDocumentWindow : WccWindow
    {
        /// <summary>
        /// Holds the last dialog created by ShowException; each call replaces it.
        /// </summary>
        private ExceptionWindow exceptionWindow;
        private ManageCommonSettings manageCommonSettings;
        /// <summary>
        /// Worker started by InitCredentialsAndCookie that obtains credentials and the cookie off
        /// the UI thread.
        /// </summary>
        private Thread checkCollectionUrlThread;
        /// <summary>
        /// Filled by the email-address worker thread and read by its onFinished callback on the UI
        /// thread only after the worker has sorted it.
        /// </summary>
        private ArrayList addresses;
        private Thread initEmailAddressesThread;

        #region Properties

        /// <summary>
        /// Passed to both dossier selectors and the search window; Guid.Empty also decides whether
        /// portal load errors are shown to the user.
        /// </summary>
        public System.Guid AdministrationIdToFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the credentials worker from GetCookieForSite once the user has supplied a name
        /// and password.
        /// </summary>
        public Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie AuthCookie
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced by the result of CredentialsWindow.GetCredentials; every later use casts it to
        /// NetworkCredential, so it must hold that type.
        /// </summary>
        public ICredentials Credentials
        {
            get;
            set;
        }

        /// <summary>
        /// Target mail: a null value is handled when filling the combo box, but OkButton_Click
        /// reads its Attachments directly.
        /// </summary>
        public MailItem MailItem
        {
            get;
            set;
        }

        public string SiteCollectionUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Used only to reach the current MAPI user when the mail gives no sender address.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Application Application
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Only creates the settings manager; the rest of the setup waits for the Loaded event.
        /// </summary>
        public SelectDocumentWindow()
        {
            InitializeComponent();

            this.manageCommonSettings = new ManageCommonSettings();
        }

        #region Initialization

        /// <summary>
        /// Applies localized captions and passes the configured culture to the subject dossier and
        /// document selectors.
        /// </summary>
        private void InitResources()
        {
            this.Title = BelreLor.Properties.Resources.SelectDocumentWindow_Title;
            this.headerTitle.Text = this.Title;
            this.headerDescription.Text = BelreLor.Properties.Resources.SelectDocumentWindow_Description;
            this.dossierTypeLabel.Content = BelreLor.Properties.Resources.SelectDocumentWindow_WhichDossierType;
            this.partyDossierRadioButton.Content = BelreLor.Properties.Resources.SelectDocumentWindow_PartyDossier;
            this.subjectDossierRadioButton.Content = BelreLor.Properties.Resources.SelectDocumentWindow_SubjectDossier;
            this.dossierLabel.Text = BelreLor.Properties.Resources.SelectDocumentWindow_SubjectDossiers;
            this.documentLabel.Text = BelreLor.Properties.Resources.SelectDocumentWindow_Documents;
            this.emailLabel.Content = BelreLor.Properties.Resources.SelectDocumentWindow_SelectEmailAndDossier;

            subjectDossierSelector.SetCulture(Properties.Settings.Default.UsedCulture);

            documentSelector.SetCulture(Properties.Settings.Default.UsedCulture);
        }

        /// <summary>
        /// Runs on the UI thread through the onFinished callback, after Credentials has been set;
        /// an invalid cast of Credentials here ends up in that callback's catch block.
        /// </summary>
        private void InitGui()
        {
            this.InitEmailAddressesComboBox(MailItem);

            this.partyDossierSelector.AdministrationIdToFilter = AdministrationIdToFilter;
            this.partyDossierSelector.Portal = SiteCollectionUrl;
            this.partyDossierSelector.SearchPartyBasedOnObjectName =  Settings.Default.SearchPartyBasedOnObjectName;
            this.partyDossierSelector.SiteCollectionUrl = SiteCollectionUrl;
            // Both dossier selectors report load failures to the same handler, which decides by
            // AdministrationIdToFilter whether to show anything.
            this.partyDossierSelector.PortalLoadError += SubjectDossierSelector_PortalLoadError;

            this.subjectDossierSelector.Portal = SiteCollectionUrl;
            this.subjectDossierSelector.AdministrationIdForFiltering = AdministrationIdToFilter.ToString();
            this.subjectDossierSelector.SiteCollectionUrl = SiteCollectionUrl;
            // Chained assignment gives both dossier selectors the user name from the credentials
            // entered.
            this.partyDossierSelector.UserId = this.subjectDossierSelector.UserId = ((NetworkCredential)Credentials).UserName;
            // Loading starts only after portal, filter, site URL and user id have been set on the
            // selector.
            this.subjectDossierSelector.LoadDossierSelector();
            this.subjectDossierSelector.PortalLoadError += SubjectDossierSelector_PortalLoadError;
            this.subjectDossierSelector.PortalError += SubjectDossierSelector_PortalError;

            this.documentSelector.SiteCollectionUrl = SiteCollectionUrl;
            // The document selector reuses the same user id, copied from the subject selector.
            this.documentSelector.UserId = subjectDossierSelector.UserId;
        }

        /// <summary>
        /// Builds three callbacks that the worker runs on the UI thread: continue with InitGui,
        /// close the window on cancel, or report an error.
        /// </summary>
        private void InitCredentialsAndCookie()
        {
            Action onFinished = new Action(delegate()
            {
                try
                {
                    this.InitGui();
                }
                catch (Exception ex)
                {
                    // Only the stack trace is shown, not the exception message.
                    this.ShowException(ex.StackTrace);
                }
            });

            Action onCancel = new Action(delegate()
            {
                // Cancelling the credentials prompt closes the window that hosts this one.
                Window.GetWindow(this).Close();
            });

            Action<string, Exception> onError = new Action<string, Exception>(delegate(string msg, Exception thrownException)
            {
                this.ShowException(msg, thrownException);
                // Logged with the fixed user "UNKNOWN" because the failure may occur before any
                // credentials are known.
                Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "NextButton_Click-CheckIfFileNameExists-exception:" + msg, null);
            });

            // Created on the UI thread and passed, together with the Dispatcher, to
            // GetCredentials, which runs on the worker.
            CredentialsWindow credentialsWindow = new CredentialsWindow();

            this.checkCollectionUrlThread = new Thread(delegate()
            {
                try
                {
                    // get credentials            
                    bool cancelClicked;
                    // Blocks the worker until the user confirms or cancels; the cancel flag is
                    // checked before anything uses the credentials.
                    this.Credentials = CredentialsWindow.GetCredentials(this.SiteCollectionUrl, credentialsWindow, out cancelClicked, this.Dispatcher);

                    if (cancelClicked)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, onCancel);
                        return;
                    }

                    using (Welrero.CommunicationCentre.WebClients.WebClient webClient = new Welrero.CommunicationCentre.WebClients.WebClient(SiteCollectionUrl, true))
                    {
                        // save portal url in settings
                        this.AuthCookie = webClient.DocumentManagementService.GetCookieForSite(this.SiteCollectionUrl, ((NetworkCredential)this.Credentials).UserName, ((NetworkCredential)this.Credentials).Password);

                        // The known-portal lookup uses the lowercased URL, so a URL that differs
                        // only in case from a stored lowercase entry is not added again.
                        if (!manageCommonSettings.GetKnownPortals().Contains(SiteCollectionUrl.ToLower()))
                        {
                            manageCommonSettings.AddPortalSetting(SiteCollectionUrl, true);
                        }                        

                        // Invoke is synchronous, so InitGui finishes on the UI thread before the
                        // worker disposes the web client.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, onFinished);
                    }
                }
                catch (ThreadAbortException)
                {
                    // do nothing.
                }
                catch (Exception ex)
                {
                    // Any other failure (credentials, cookie request, settings) is reported on the
                    // UI thread; a thread abort ends the worker silently.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, ex.Message, ex);
                }
            });
            // The thread starts and the method returns at once, without waiting for credentials.
            this.checkCollectionUrlThread.Start();
        }

        /// <summary>
        /// Fills the combo box only once; if it already has items, only the progress bar is hidden.
        /// A null mail gives a single italic entry and no worker thread.
        /// </summary>
        private void InitEmailAddressesComboBox(MailItem mail)
        {
            if (this.emailComboBox.Items.Count == 0)
            {
                if (mail == null)
                {
                    ComboBoxItem otherComboItem = new ComboBoxItem();
                    otherComboItem.Content = BelreLor.Properties.Resources.OtherWord;
                    otherComboItem.FontStyle = System.Windows.FontStyles.Italic;
                    this.emailComboBox.Items.Add(otherComboItem);
                    this.emailProgressBar.Visibility = Visibility.Hidden;
                    return ;
                }

                // The same variable is captured by the worker and by onFinished, so the
                // preselection uses whatever address the worker finally stores here.
                string senderAddress = mail.SenderEmailAddress;

                this.addresses = new ArrayList();

                // This action will be executed when the thread has retrieved the email addresses
                Action onFinished = new Action(delegate()
                {
                    // Runs on the UI thread; addresses are already sorted, so the combo box lists
                    // them alphabetically.
                    foreach (string address in this.addresses)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = address;
                        this.emailComboBox.Items.Add(item);
                            
                        // An exact string match preselects the sender wherever it lands in the
                        // sorted list.
                        if (address == senderAddress)
                        {
                            item.IsSelected = true;
                        }
                    }

                    // The italic "Other" entry always goes last; choosing it opens the search
                    // window in EmailComboBox_SelectionChanged.
                    ComboBoxItem otherItem = new ComboBoxItem();
                    otherItem.Content = BelreLor.Properties.Resources.Other;
                    otherItem.FontStyle = System.Windows.FontStyles.Italic;
                    this.emailComboBox.Items.Add(otherItem);
                    this.emailProgressBar.Visibility = Visibility.Hidden;
                });

                Action<string, Exception> onError = new Action<string, Exception>(delegate(string msg, Exception thrownException)
                {
                    this.ShowException(msg, thrownException);
                });


                // Worker that reads Outlook data for the sender and the recipients, each in its
                // own try, so a failure in one part still lets the other run.
                this.initEmailAddressesThread = new Thread(delegate()
                {
                    try
                    {
                        try
                        {                            
                            // Sender order of preference: the SMTP address of the sending account,
                            // then SenderEmailAddress, then the primary SMTP address of the
                            // current MAPI user's Exchange account.
                            if(null != mail.SendUsingAccount)
                            {
                                senderAddress = mail.SendUsingAccount.SmtpAddress;
                            }
                            else if (null != mail.SenderEmailAddress)
                            {
                                senderAddress = mail.SenderEmailAddress;
                            }
                            else
                            {
                                Recipient currentUser = this.Application.GetNamespace("MAPI").CurrentUser;
                                if(null != currentUser)
                                {
                                    ExchangeUser EOAlias = currentUser.AddressEntry.GetExchangeUser();
                                    if(null != EOAlias)
                                        senderAddress = EOAlias.PrimarySmtpAddress;
                                }      
                            }

                            // An empty sender is skipped, so the list may start with recipients
                            // only.
                            if (!String.IsNullOrEmpty(senderAddress))
                                this.addresses.Add(senderAddress);

                        }
                        catch (ThreadAbortException)
                        {
                            // do nothing
                        }
                        catch (Exception ex)
                        {
                            BelreLor.Utils.LogMessage(this.SiteCollectionUrl, "", "DossierSelectionFunction", "InitEmailAddressesComboBox: " + BelreLor.Properties.Resources.DossierSelectionFunction_ErrorRetrievingSender, ex);
                            // The error is shown with a null exception and the recipient step
                            // still runs.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.DossierSelectionFunction_ErrorRetrievingSender, (Exception)null);
                        }

                        try
                        {
                            // Unresolved recipients are resolved first so that their AddressEntry
                            // can yield an address.
                            foreach (Recipient recipient in mail.Recipients)
                            {
                                if(recipient.Resolved == false)
                                    recipient.Resolve();

                                string emailAddress = string.Empty;

                                try
                                {
                                    // Falls back to the raw recipient address when the helper
                                    // returns empty; any exception leaves an empty address, which
                                    // is skipped.
                                    emailAddress = MailUtils.DetermineEmailAddressFromAddressEntry(recipient.AddressEntry);
                                    if (String.IsNullOrEmpty(emailAddress))
                                    {
                                        emailAddress = recipient.Address;
                                    }
                                }
                                catch
                                {
                                    emailAddress = "";
                                }

                                if (!String.IsNullOrEmpty(emailAddress))
                                {
                                    // Duplicates are dropped by exact string comparison; for
                                    // example, a sender who also appears in To is listed once.
                                    if (!this.addresses.Contains(emailAddress))
                                    {
                                        this.addresses.Add(emailAddress);
                                    }
                                }

                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // do nothing                        
                        }
                        catch (Exception ex)
                        {
                            BelreLor.Utils.LogMessage(this.SiteCollectionUrl, "", "DossierSelectionFunction", "InitEmailAddressesComboBox: " + BelreLor.Properties.Resources.DossierSelectionFunction_ErrorRetrievingReceivers, ex);
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, BelreLor.Properties.Resources.DossierSelectionFunction_ErrorRetrievingReceivers, (Exception)null);
                        }

                        // Sorting uses the default string comparer and happens before the
                        // hand-off, so the UI thread never sees the list while it is changing.
                        this.addresses.Sort();
                        // Synchronous hand-off: the worker waits here until the combo box has been
                        // filled.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, onFinished);
                    }
                    catch (ThreadAbortException)
                    {
                        // do nothing                
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the two inner blocks, for example during Sort,
                        // and shows the message with the full exception.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, onError, ex.Message, ex);
                    }
                });

                this.initEmailAddressesThread.Start();
            }
            else
            {
                // Items are already present, so only the progress indicator needs clearing.
                this.emailProgressBar.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Show Error handling
        /// <summary>
        /// Convenience overload for a message with no exception.
        /// </summary>
        private void ShowException(string msg)
        {
            this.ShowException(msg, null);
        }

        /// <summary>
        /// Shows the error modally; the caller is blocked until the user closes it.
        /// </summary>
        private void ShowException(string msg, Exception exception)
        {
            this.exceptionWindow = new ExceptionWindow(msg, exception);
            this.exceptionWindow.ShowDialog();
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Starts the credentials worker, which returns immediately, and then applies the localized
        /// texts without waiting for it.
        /// </summary>
        private void SelectDocumentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitCredentialsAndCookie();

            this.InitResources();
        }

        /// <summary>
        /// Whichever dossier selector raised the event, its new dossier becomes the source of the
        /// document list.
        /// </summary>
        private void DossierSelector_DossierSelectionChanged(object sender, DossierArgs e)
        {
            this.documentSelector.SelectedDossier = e.NewDossierDetails;
        }

        /// <summary>
        /// Downloads each selected document into a fresh temp folder, attaches it to the mail and
        /// deletes the file. Any error is shown in a dialog, and the window closes afterwards in
        /// every case.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            List<DocumentDetails> documents = this.documentSelector.SelectedDocuments;
            Attachments attachments = null;
            string tmpDirectory = null;

            try
            {
                attachments = MailItem.Attachments;
                // The "N" format gives 32 hex digits with no hyphens, so the folder looks like
                // <temp>\Wcc_<32 hex digits>.
                string guid = System.Guid.NewGuid().ToString("N");

                tmpDirectory = Path.GetTempPath();                
                // Makes sure the temp path ends in a backslash before the folder name is appended.
                if (!tmpDirectory.EndsWith("\\")) 
                    tmpDirectory = tmpDirectory + @"\";

                tmpDirectory = tmpDirectory + @"Wcc_" + guid;
                
                Directory.CreateDirectory(tmpDirectory);                

                foreach (DocumentDetails document in documents)
                {
                    // GetFileName keeps only the last path segment. If the resolved file does not
                    // sit directly in the temp folder (compared case-insensitively), the method
                    // throws, and documents already attached stay on the mail.
                    string tmpFile = Path.GetFullPath(Path.Combine(tmpDirectory, Path.GetFileName(document.Name)));
                    if (!String.Equals(Path.GetDirectoryName(tmpFile), Path.GetFullPath(tmpDirectory), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("Invalid document name: " + document.Name);
                    }
                    // A new client per document sends the window's credentials with the download.
                    using (System.Net.WebClient downloadClient = new System.Net.WebClient {
                        Credentials = (ICredentials)Credentials
                    })
                    {
                        downloadClient.DownloadFile(document.Url, tmpFile);
                    }

                    // olByValue embeds a copy in the mail, so the temporary file can be deleted at
                    // once; the document name becomes the attachment's display name.
                    attachments.Add(tmpFile, OlAttachmentType.olByValue, 1, document.Name);
                    File.Delete(tmpFile);
                }
                // Non-recursive delete succeeds only when the folder is empty, which holds once
                // every file has been deleted.
                Directory.Delete(tmpDirectory);
            } 
            catch(System.Security.SecurityException ex)
            { 
                // A security exception gets a specific message about the temp path not being
                // accessible.
                ExceptionWindow exceptionWindow = new ExceptionWindow(BelreLor.Properties.Resources.AttachSharePointDocument_TempPathInaccessible, ex);
                exceptionWindow.ShowDialog();                
            }
            catch (Exception exception)
            {
                ExceptionWindow exceptionWindow = new ExceptionWindow(exception);
                exceptionWindow.ShowDialog();                
            }
            finally 
            {
                // Removes the folder recursively if it still exists, for example after a failed
                // download; errors here are ignored.
                if (tmpDirectory != null && Directory.Exists(tmpDirectory))
                {
                    try
                    {
                        Directory.Delete(tmpDirectory, true);
                    }
                    catch (Exception)
                    {
                        // temporary files are left behind if they cannot be removed
                    }
                }
                if (attachments != null)
                {
                    // Releases the Outlook Attachments COM reference taken at the start of the try
                    // block.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);                    
                }
            }

            // Reached after success and after an error dialog alike, since every exception is
            // caught above.
            this.Close();
        }

        /// <summary>
        /// Switching to party dossiers shows the party grid and clears the document selector's
        /// dossier, so the previous choice no longer applies.
        /// </summary>
        private void PartyDossierRadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.dossierLabel.Text = BelreLor.Properties.Resources.SelectDocumentWindow_PartyDossiers;
            partyDossierGrid.Visibility = Visibility.Visible;
            subjectDossierSelector.Visibility = Visibility.Hidden;
            this.documentSelector.SelectedDossier = null;
        }

        /// <summary>
        /// Mirror of the party handler: shows the subject selector and clears the selected dossier.
        /// </summary>
        private void SubjectDossierRadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.dossierLabel.Text = BelreLor.Properties.Resources.SelectDocumentWindow_SubjectDossiers;
            partyDossierGrid.Visibility = Visibility.Hidden;
            subjectDossierSelector.Visibility = Visibility.Visible;            
            this.documentSelector.SelectedDossier = null;
        }

        #region e-mail combobox

        /// <summary>
        /// "Other" opens the search window and adds the chosen dossier; any other address loads the
        /// relation dossiers for that address under the current user name.
        /// </summary>
        private void EmailComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox emailComboBox = sender as ComboBox;

            // Setting SelectedIndex to -1 below raises this handler again; this check makes that
            // second call do nothing.
            if (emailComboBox.SelectedIndex != -1 && emailComboBox.SelectedItem != null)
            {
                if ((emailComboBox.SelectedItem as ComboBoxItem).Content.ToString().Equals(BelreLor.Properties.Resources.Other))
                {
                    SearchWindow searchWindow = new SearchWindow();
                    searchWindow.SiteCollectionUrl = this.SiteCollectionUrl;
                    searchWindow.AdministrationIdToFilter = AdministrationIdToFilter;


                    // A null or false dialog result counts as cancel, and nothing changes.
                    if (searchWindow.ShowDialog().GetValueOrDefault())
                    {
                        Dictionary<string, object> dossierValues = searchWindow.DossierToAdd;

                        if (dossierValues != null)
                        {
                            try
                            {
                                // The dossier values must contain a "Name" key; a missing key or a
                                // failure while adding is shown to the user instead of being
                                // rethrown.
                                this.partyDossierSelector.AddRelationDossier(dossierValues["Name"].ToString(), dossierValues);
                            }
                            catch(Exception ex)
                            {
                                this.ShowException(BelreLor.Properties.Resources.ErrorLoadingDossier, ex);
                            }

                            // reset combobox to ensure raising eventhandler for selected entry even if its not the first one in the list
                            emailComboBox.SelectedIndex = -1;
                        }
                    }                        
                }
                else 
                {
                    string email = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
                    // Uses the user name from the credentials, so this needs Credentials to be a
                    // NetworkCredential.
                    this.partyDossierSelector.LoadRelationDossiers(email, this.SiteCollectionUrl, ((NetworkCredential)this.Credentials).UserName);
                }
            }
        }

        #endregion e-mail combobox

        #region ErrorEvents

        /// <summary>
        /// Wraps a portal error from the subject selector in a localized message together with the
        /// exception.
        /// </summary>
        private void SubjectDossierSelector_PortalError(object sender, Exception e)
        {
            this.ShowException(BelreLor.Properties.Resources.DossierSelectionPF_PortalError, e);
        }

        /// <summary>
        /// Both dossier selectors use this handler, but a message appears only when no
        /// administration filter is set; otherwise the error is dropped without being logged.
        /// </summary>
        private void SubjectDossierSelector_PortalLoadError(object sender, Exception e)
        {
            // UST-533: only show msg on subjectDosier
            if (this.AdministrationIdToFilter.Equals(Guid.Empty))
            {
                this.ShowException(String.Format(Properties.Resources.LoadingPortalError, BelreLor.Properties.Resources.LoadingPortalError_NoDossiersFound));
                BelreLor.Utils.LogMessage(this.SiteCollectionUrl, "UNKNOWN", "SytaZa.DossierSelectionFunction", "SubjectDossierSelector_PortalLoadError-exception", e);
            }
        }

        #endregion ErrorEvents

        #endregion
    }
}
