/*
 * Dialog that fetches template settings for a document library from the document management
 * service and applies them to an open Word document. On load it starts a worker thread that asks
 * for the library's own settings. If the library has them they are applied at once; otherwise all
 * settings are listed, the user picks one and OK applies it. Applying runs on a second worker
 * thread that sets the margins, merges styles from an alternate body template, copies header and
 * footer content from template documents into every section, and then closes the dialog with
 * DialogResult true. Worker threads touch controls only through Dispatcher.Invoke, and each step
 * reports its own failure through GlobalResources.ShowError so later steps still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;
using Word = Microsoft.Office.Interop.Word;
using BelreLor.Properties;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for LoadTemplateSettings.xaml
    /// </summary>
    public partial class LoadTemplateSettings : WccWindow
    {
        #region Private Fields

        /// <summary>
        /// Worker started by FetchTemplateSettings, kept so Closing can abort it; the thread
        /// started by ApplySettingsToDocument is not stored here.
        /// </summary>
        Thread loadthread;
        /// <summary>
        /// Set once the window starts closing, so the apply thread's completion step neither sets
        /// DialogResult nor calls Close on a window that is already closing.
        /// </summary>
        bool isClosing;

        #endregion

        #region Constructors

        /// <summary>
        /// With this constructor no header or footer is loaded. Neither constructor sets
        /// SiteCollectionUrl, so it must be assigned before the window loads, because the fetch
        /// thread builds its WebClient from it.
        /// </summary>
        public LoadTemplateSettings(Word.Document document, string documentLibraryPath)
        {
            InitializeComponent();

            SelectedDocumentLibrary = documentLibraryPath;
            Document = document;
            LoadFooter = false;
            LoadHeader = false;
        }

        public LoadTemplateSettings(Word.Document document, string documentLibraryPath, bool loadHeader, bool loadFooter)
        {
            InitializeComponent();

            SelectedDocumentLibrary = documentLibraryPath;
            Document = document;
            LoadFooter = loadFooter;
            LoadHeader = loadHeader;
        }

        #endregion

        #region Public Properties

        public Word.Document Document { get; set; }

        public string SelectedDocumentLibrary { get; set; }

        /// <summary>
        /// Set either from the fetch result or from the list selection; ApplySettingsToDocument
        /// reads every value from it, so it must be set before that call.
        /// </summary>
        public TemplateSettings SelectedTemplateSettings { get; set; }

        public string SelectedSiteName { get; set; }

        public string SelectedSiteDescription { get; set; }

        public List<TemplateSettings> AllTemplateSettings { get; set; }

        /// <summary>
        /// Indicates whether the header should be loaded and applied to the document
        /// </summary>
        public bool LoadHeader { get; set; }

        /// <summary>
        /// Indicates whether the footer should be loaded and applied to the document
        /// </summary>
        public bool LoadFooter { get; set; }

        public string SiteCollectionUrl { get; set; }
        #endregion

        #region Private

        #region Events

        /// <summary>
        /// Labels are filled before the fetch starts, so the loading grid shows its text while the
        /// worker runs.
        /// </summary>
        private void LoadTemplateSettings_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
            FetchTemplateSettings();
        }

        /// <summary>
        /// Only the fetch thread is aborted; an apply run in progress goes on, and isClosing keeps
        /// its completion step from closing the window again.
        /// </summary>
        private void LoadTemplateSettings_Closing(object sender, CancelEventArgs e)
        {
            isClosing = true;
            AbortThreads();
        }

        /// <summary>
        /// A cleared selection disables OK, so the button only reaches ApplySettingsToDocument with
        /// an item selected.
        /// </summary>
        private void TemplateSettingsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedTemplateSettings = (sender as ListView).SelectedItem as TemplateSettings;
            if (SelectedTemplateSettings == null)
            {
                okButton.IsEnabled = false;
                return;
            }
            SelectedSiteName = SelectedTemplateSettings.SiteName;
            SelectedSiteDescription = SelectedTemplateSettings.SiteDescription;

            okButton.IsEnabled = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ApplySettingsToDocument();
        }

        #endregion

        private void AbortThreads()
        {
            if (loadthread != null && loadthread.IsAlive)
                loadthread.Abort();
        }

        /// <summary>
        /// The service calls run on a worker thread. onFinished is invoked on the UI thread from
        /// the finally block, so it runs after success and after failure alike; when the first call
        /// fails, both arguments are null, neither branch runs, and only the loading grid is
        /// hidden.
        /// </summary>
        private void FetchTemplateSettings()
        {
            Action<TemplateSettings, List<TemplateSettings>> onFinished = (selectedSettings, allSettings) =>
            {
                // A library with its own settings skips the list and applies them straight away.
                if (selectedSettings != null)
                {
                    SelectedTemplateSettings = selectedSettings;
                    SelectedSiteName = selectedSettings.SiteName;
                    SelectedSiteDescription = selectedSettings.SiteDescription;
                    ApplySettingsToDocument();
                }
                else if (allSettings != null)
                {
                    // Otherwise the user picks from all settings, and the selection handler
                    // enables OK.
                    templateSettingsListView.ItemsSource = allSettings;
                    AllTemplateSettings = allSettings;
                    templateSettingsListView.Visibility = Visibility.Visible;
                    settingsLabel.Visibility = Visibility.Visible;
                }

                // onFinished already runs on the UI thread, so this Invoke executes synchronously.
                Dispatcher.Invoke(GlobalResources.HideUIElement, loadingGrid);
            };

            ThreadStart threadStart = new ThreadStart(() =>
            {
                Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                DocumentManagementServiceClient client = null;
                TemplateSettings selectedTemp = null;
                List<TemplateSettings> allTemp = null;

                try
                {
                    using (WebClient webclient = new WebClient(SiteCollectionUrl, true))
                    {
                        // The library path is the lookup key; only a null result, meaning no
                        // settings for this library, leads to fetching the full list.
                        selectedTemp = webclient.DocumentManagementService.GetTemplateSetting(SelectedDocumentLibrary);

                        if (selectedTemp == null)
                        {
                            allTemp = webclient.DocumentManagementService.GetAllTemplateSettings().ToList();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_LoadError, exc);
                }
                finally
                {
                    // Kept in finally so the dialog leaves its loading state whatever the service
                    // calls did.
                    Dispatcher.Invoke(DispatcherPriority.Normal, onFinished, selectedTemp, allTemp);
                    if (client != null && client.State != System.ServiceModel.CommunicationState.Faulted)
                        client.Close();
                }
            });

            loadthread = new Thread(threadStart);
            loadthread.Start();
        }

        /// <summary>
        /// Called on the UI thread, from OK or from the fetch completion, because it sets
        /// loadingTextBlock directly before starting its worker.
        /// </summary>
        private void ApplySettingsToDocument()
        {
            Action onFinished = () =>
            {
                Dispatcher.Invoke(GlobalResources.HideUIElement, loadingGrid);
                if (isClosing)
                    return;
                DialogResult = true;
                Close();
            };

            // Changes a control, so the worker calls it only through Dispatcher.Invoke.
            Action<string> onProgress = msg =>
            {
                progressLabel.Content = msg;
            };

            loadingTextBlock.Text = Properties.Resources.LoadTemplateSettings_ApplySettings;

            Thread thread = new Thread(new ThreadStart(() =>
            {
                Dispatcher.Invoke(GlobalResources.ShowUIElement, loadingGrid);

                Dispatcher.Invoke(onProgress, Properties.Resources.LoadTemplateSettings_ApplyingMargins);

                // Settings hold margins in centimetres, while PageSetup takes points;
                // CentimetersToPoints converts, e.g. 2.5 cm gives about 70.87 pt at about 28.35 pt
                // per cm. Each margin has its own try, so one rejected value does not stop the
                // others.
                try { Document.PageSetup.LeftMargin = Document.Application.CentimetersToPoints(SelectedTemplateSettings.LeftMargin); }
                catch (Exception exc) { Dispatcher.Invoke(GlobalResources.ShowError, null, string.Format(Properties.Resources.LoadTemplateSettings_ApplySettingsError_LeftMargin, SelectedTemplateSettings.LeftMargin.ToString()), exc); }

                try { Document.PageSetup.RightMargin = Document.Application.CentimetersToPoints(SelectedTemplateSettings.RightMargin); }
                catch (Exception exc) { Dispatcher.Invoke(GlobalResources.ShowError, null, string.Format(Properties.Resources.LoadTemplateSettings_ApplySettingsError_RightMargin, SelectedTemplateSettings.RightMargin.ToString()), exc); }

                try { Document.PageSetup.TopMargin = Document.Application.CentimetersToPoints(SelectedTemplateSettings.TopMargin); }
                catch (Exception exc) { Dispatcher.Invoke(GlobalResources.ShowError, null, string.Format(Properties.Resources.LoadTemplateSettings_ApplySettingsError_TopMargin, SelectedTemplateSettings.TopMargin.ToString()), exc); }

                try { Document.PageSetup.BottomMargin = Document.Application.CentimetersToPoints(SelectedTemplateSettings.BottomMargin); }
                catch (Exception exc) { Dispatcher.Invoke(GlobalResources.ShowError, null, string.Format(Properties.Resources.LoadTemplateSettings_ApplySettingsError_BottomMargin, SelectedTemplateSettings.BottomMargin.ToString()), exc); }

                // Failures of the body template are reported here, because
                // ApplyAlternateBodyTemplate lets exceptions from attaching a template or updating
                // styles propagate.
                try
                {
                    Dispatcher.Invoke(onProgress, Properties.Resources.LoadTemplateSettings_ApplyingAlternateBodyTemplate);
                    ApplyAlternateBodyTemplate();
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_ApplySettingsError_ApplyingAlternateBodyTemplate, exc);
                }

                Dispatcher.Invoke(onProgress, Properties.Resources.LoadTemplateSettings_ApplyingHeaderFooter);
                // Not wrapped in try; ApplyHeaderAndFooter catches and reports its own errors.
                ApplyHeaderAndFooter();

                Document.Application.DisplayDocumentInformationPanel = Settings.Default.ShowWordDocumentPanel;
                // onFinished hides the loading grid and closes the dialog with DialogResult true
                // unless the window is already closing.
                Dispatcher.Invoke(DispatcherPriority.Normal, onFinished);
            }));
            thread.Start();
        }

        /// <summary>
        /// Each template path is opened as a new document, and its whole content is copied and
        /// pasted into every section of Document. A header or footer is used only when its flag is
        /// set and its path is not empty. A template that fails to open is closed and skipped, and
        /// the other one still applies.
        /// </summary>
        private void ApplyHeaderAndFooter()
        {
            // Type.Missing makes Word use its default for each optional COM argument.
            object Nothing = Type.Missing;
            object readonlyDoc = false;

            Word.Document headerDocument = null;
            Word.Document footerDocument = null;

            if (LoadHeader && !string.IsNullOrEmpty(SelectedTemplateSettings.HeaderPath))
            {
                // First let's open an word-document which has the same headline as we want
                try
                {
                    object objectHeaderPath = SelectedTemplateSettings.HeaderPath;
                    // Documents.Add takes Template, NewTemplate, DocumentType and Visible, so the
                    // false passed last creates the copy invisibly.
                    headerDocument = Document.Application.Documents.Add(ref objectHeaderPath, ref Nothing, ref Nothing, ref readonlyDoc);
                    headerDocument.Protect(Word.WdProtectionType.wdNoProtection, ref Nothing, ref Nothing, ref Nothing, ref Nothing);
                    headerDocument.RunAutoMacro(Word.WdAutoMacros.wdAutoExec);
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_ApplySettingsError_headerDoc, exc);
                    // A partly created document is closed without saving, and nulling it keeps the
                    // copy loop from using it.
                    CloseTemporaryDocument(headerDocument);
                    headerDocument = null;
                }
            }

            if (LoadFooter && !string.IsNullOrEmpty(SelectedTemplateSettings.FooterPath))
            {
                // the we do the same for the footer
                try
                {
                    object objectFooterPath = SelectedTemplateSettings.FooterPath;
                    footerDocument = Document.Application.Documents.Add(ref objectFooterPath, ref Nothing, ref Nothing, ref readonlyDoc);
                    footerDocument.Protect(Word.WdProtectionType.wdNoProtection, ref Nothing, ref Nothing, ref Nothing, ref Nothing);
                    footerDocument.RunAutoMacro(Word.WdAutoMacros.wdAutoExec);
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_ApplySettingsError_footerDoc, exc);
                    CloseTemporaryDocument(footerDocument);
                    footerDocument = null;
                }
            }

            // Entered only when at least one template opened; the finally closes both templates
            // even when pasting fails.
            if (headerDocument != null | footerDocument != null)
            {
                try
                {
                    // and now we copy the content of our opned word-document to the original document
                    foreach (Word.Section section in Document.Sections)
                    {
                        if (headerDocument != null)
                        {
                            // Copy goes through the system clipboard, replacing whatever the user
                            // had there. It is repeated for each section because the footer copy
                            // below overwrites the clipboard.
                            headerDocument.Content.Copy();
                            // With a different first page only the first-page header receives the
                            // content; otherwise the first-page, primary and even-page headers all
                            // get it, and footers follow the same rule.
                            if (Document.PageSetup.DifferentFirstPageHeaderFooter == -1) // if differing header/footer is selected this is -1
                                section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                            else
                            {
                                section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                                section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                                section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterEvenPages].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                            }
                        }

                        if (footerDocument != null)
                        {
                            footerDocument.Content.Copy();
                            if (Document.PageSetup.DifferentFirstPageHeaderFooter == -1) // if differing header/footer is selected this is -1
                                section.Footers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                            else
                            {
                                section.Footers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                                section.Footers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                                section.Footers[Word.WdHeaderFooterIndex.wdHeaderFooterEvenPages].Range.PasteAndFormat(Word.WdRecoveryType.wdFormatOriginalFormatting);
                            }

                        }
                    }
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_ApplySettingsError_applyheaderfooterDoc, exc);
                }
                finally
                {
                    // close the temporal documents
                    CloseTemporaryDocument(headerDocument);
                    CloseTemporaryDocument(footerDocument);
                }
            }
        }

        /// <summary>
        /// Closes a temporary template document without saving. Null is ignored, and a close
        /// failure is only reported, so callers carry on.
        /// </summary>
        private void CloseTemporaryDocument(Word.Document tempDocument)
        {
            if (tempDocument == null)
                return;
            object donotSave = Word.WdSaveOptions.wdDoNotSaveChanges;
            object missing = Type.Missing;
            try { tempDocument.Close(ref donotSave, ref missing, ref missing); }
            catch (Exception exc) { Dispatcher.Invoke(GlobalResources.ShowError, null, Properties.Resources.LoadTemplateSettings_ApplySettingsError_applyheaderfooterDoc, exc); }
        }

        /// <summary>
        /// Attaches the body template only long enough for UpdateStyles to copy its styles into
        /// Document, then restores the template attached before. An empty BodyTemplatePath leaves
        /// the document untouched. A failure while restoring is ignored, which would leave the body
        /// template attached.
        /// </summary>
        private void ApplyAlternateBodyTemplate()
        {
            if (!string.IsNullOrEmpty(SelectedTemplateSettings.BodyTemplatePath))
            {
                Word.Template attachedTemplate = Document.get_AttachedTemplate() as Word.Template;
                object bodyTemplatePath = SelectedTemplateSettings.BodyTemplatePath;

                Document.set_AttachedTemplate(ref bodyTemplatePath); // attach now
                Document.UpdateStyles(); // update styles
                try
                {
                    Document.set_AttachedTemplate(attachedTemplate); // reset previously attached template
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets all texts from resources and starts in the loading state, with the list and its
        /// label hidden until the fetch returns a list.
        /// </summary>
        private void InitGui()
        {
            Title = Properties.Resources.LoadTemplateSettings_Title;
            headerTitleLabel.Content = Properties.Resources.LoadTemplateSettings_HeaderTitleLabel;
            descriptionTextBlock.Text = Properties.Resources.LoadTemplateSettings_DescriptionTextBlock;
            settingsLabel.Content = Properties.Resources.LoadTemplateSettings_SettingsLoaded;
            loadingTextBlock.Text = Properties.Resources.LoadTemplateSettings_LoadingSettingsText;
            progressLabel.Content = string.Empty;
            cancelButton.Content = Properties.Resources.CancelButton;
            okButton.Content = Properties.Resources.OkButton;
            templateSettingsListView.Visibility = Visibility.Hidden;
            settingsLabel.Visibility = Visibility.Hidden;
            loadingGrid.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
