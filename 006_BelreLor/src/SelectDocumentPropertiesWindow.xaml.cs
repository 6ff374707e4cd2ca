/*
 * Lets the user pick some of a Word document's content-type properties and refills their values
 * from the document management service, or refreshes all of them without a window. The window
 * shows the properties once Loaded confirms the document path is a web address. On OK it reads the
 * selection on the UI thread, then fetches the values on a worker thread. The results go back
 * through the Dispatcher into UpdateDocumentProperties, which writes each value into the matching
 * MetaProperty. Closing the window aborts a fetch that is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;

namespace BelreLor
{
    /// <summary>
    /// Interaktionslogik für SelectDocumentPropertiesWindow.xaml
    /// </summary>
    public partial class SelectDocumentPropertiesWindow : WccWindow
    {
        #region Fields

        /// <summary>
        /// Holds the most recently started fetch thread so that AbortThreads can stop it when the
        /// window closes.
        /// </summary>
        private Thread loadPropertiesThread = null;

        #endregion

        #region Properties

        /// <summary>
        /// Must be set before the window loads, because the Loaded handler dereferences
        /// Document.Path without a null check.
        /// </summary>
        public Document Document { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public SelectDocumentPropertiesWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Wird ausgelöst, wenn das Fenster geladen ist.
        /// </summary>
        private void SelectDocumentPropertiesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only documents opened from an http or https path can be queried; for any other path
            // an error dialog is shown and the window closes before InitGui runs.
            if (Document.Path.StartsWith("http://") || Document.Path.StartsWith("https://"))
            {
                InitGui();
            }
            else
            {
                new ExceptionWindow(Properties.Resources.SelectDocumentPropertiesWindow_DocumentPathNotAUrl, (Exception)null).ShowDialog();
                Close();
            }
        }

        /// <summary>
        /// Wird ausgelöst, wenn im Fenster auf den Ok-Button geklickt wird. 
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            KeyValuePairOfstringstring[] propertyValues = null;

            // The selection is copied here on the UI thread because WPF controls cannot be read
            // from the worker thread started below.
            string[] propertyNames = new string[propertiesListView.SelectedItems.Count];
            var properties = new List<MetaProperty>();
            for (int i = 0; i < propertiesListView.SelectedItems.Count; i++)
            {
                properties.Add((MetaProperty)propertiesListView.SelectedItems[i]);
                propertyNames[i] = ((MetaProperty)propertiesListView.SelectedItems[i]).Name;
            }

            // Runs on the UI thread through Dispatcher.Invoke, which is synchronous, so
            // propertyValues has been assigned by the worker before this reads it.
            Action onFinished = () =>
            {
                animationGrid.Visibility = Visibility.Hidden;
                UpdateDocumentProperties(properties, propertyValues);
                this.Close();
            };

            var t = new ThreadStart(() =>
            {
                // The animation grid is shown on the UI thread and stays visible until onFinished
                // hides it or ShowError receives it.
                Dispatcher.Invoke(GlobalResources.ShowUIElement, animationGrid);
                try
                {
                    using (var client = new WebClient(this.Document.Path, true))
                    {
                        try
                        {
                            propertyValues = client.DocumentManagementService.GetPropertyValuesForDocument(Document.Path, Document.Name, propertyNames);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            // For this one COM error code the call waits one second and is retried
                            // once; any other COM error is rethrown to the outer handler.
                            if (ex.ErrorCode == -2147417846)
                            {
                                Thread.Sleep(1000);
                                propertyValues = client.DocumentManagementService.GetPropertyValuesForDocument(Document.Path, Document.Name, propertyNames);
                            }
                            else
                                throw;
                        }

                        Dispatcher.Invoke(onFinished);
                    }
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex2)
                {
                    // On failure onFinished never runs, so the window stays open and the user can
                    // press OK again.
                    Dispatcher.Invoke(GlobalResources.ShowError, animationGrid, BelreLor.Properties.Resources.SelectDocumentPropertiesWindow_LoadPropertiesError, ex2);
                }
            });

            loadPropertiesThread = new Thread(t);
            loadPropertiesThread.Start();
        }

        /// <summary>
        /// Wird ausgelöst, wenn die Checkbox für das Auswählen aller List-View-Einträge angeklickt wird.
        /// </summary>
        private void SelectAllPropertiesCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (selectAllPropertiesCheckBox.IsChecked != null && selectAllPropertiesCheckBox.IsChecked.Value)
                propertiesListView.SelectAll();
            else
                propertiesListView.UnselectAll();
        }

        /// <summary>
        /// Wird ausgelöst, wenn das Fenster geschlossen wird.
        /// </summary>
        private void SelectDocumentPropertiesWindow_Closing(object sender, CancelEventArgs e)
        {
            // Stops a fetch still in progress so that it cannot call back into the closed window.
            AbortThreads();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Bricht alle laufenden Threads ab. 
        /// </summary>
        private void AbortThreads()
        {
            if (loadPropertiesThread != null && loadPropertiesThread.IsAlive)
                loadPropertiesThread.Abort();
        }

        /// <summary>
        /// Initialisiert alle GUI-Elemente.
        /// </summary>
        private void InitGui()
        {
            Title = Properties.Resources.SelectDocumentPropertiesWindow_Title;
            headerLabel.Content = Properties.Resources.SelectDocumentPropertiesWindow_HeaderLabel;
            descriptionTextBlock.Text = Properties.Resources.SelectDocumentPropertiesWindow_DescriptionTextBlock;
            selectAllPropertiesCheckBox.Content = Properties.Resources.SelectDocumentPropertiesWindow_SelectAllPropertiesCheckBox;
            cancelButton.Content = Properties.Resources.CancelButton;
            this.okButton.Content = Properties.Resources.OkButton;
            this.animationGrid.Visibility = Visibility.Hidden;
            if (Document != null)
            {
                // ContentTypeProperties supplies the MetaProperty items that OkButton_Click later
                // casts from the selection.
                this.propertiesListView.ItemsSource = Document.ContentTypeProperties;
            }
            selectAllPropertiesCheckBox.IsChecked = Properties.Settings.Default.SelectDocumentPropertiesWindow_SelectAllProperties;
        }

        /// <summary>
        /// Each returned key/value pair is applied to the first property whose Name equals the key
        /// exactly, case-sensitively. Keys with no matching property are ignored, and a property
        /// whose Name throws is skipped. propertyValues must be non-null whenever the list has
        /// entries.
        /// </summary>
        private static void UpdateDocumentProperties(List<MetaProperty> propertiesToUpdate, KeyValuePairOfstringstring[] propertyValues)
        {

            if (propertiesToUpdate != null && propertiesToUpdate.Count > 0)
            {
                propertyValues.ToList().ForEach(pv =>
                {
                    string propertyName = pv.key;
                    string propertyValue = pv.value;


                    MetaProperty propertyContainingTheValue = null;
                    foreach (MetaProperty mp in propertiesToUpdate)
                    {
                        try
                        {
                            if (mp.Name.Equals(propertyName))
                            {
                                propertyContainingTheValue = mp;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (propertyContainingTheValue != null)
                    {
                        if (propertyContainingTheValue.Type == MsoMetaPropertyType.msoMetaPropertyTypeNumber
                            && !string.IsNullOrEmpty(propertyValue))
                        {
                            // the last point or comma is the decimal separator, unless it recurs: then it groups thousands
                            int lastPointOrColon = Math.Max(propertyValue.LastIndexOf("."), propertyValue.LastIndexOf(","));
                            // Trailing zeros after the separator are trimmed only when that
                            // separator occurs once. For example, "12.500" becomes "12.5", "3.00"
                            // becomes "3", and "1.234.5" is left unchanged.
                            if (lastPointOrColon != -1 && propertyValue.IndexOf(propertyValue[lastPointOrColon]) == lastPointOrColon)
                            {
                                var indexOfLastCharacter = propertyValue.Length;
                                while (--indexOfLastCharacter > lastPointOrColon && propertyValue[indexOfLastCharacter] == '0') ;
                                // If the loop stopped on the separator itself, every decimal digit
                                // was zero and the separator is dropped too.
                                propertyValue = propertyValue.Substring(0, indexOfLastCharacter == lastPointOrColon ? lastPointOrColon : (indexOfLastCharacter + 1));
                            }

                        }
                        propertyContainingTheValue.Value = propertyValue;
                    }
                });
            }
        }

        /// <summary>
        /// Refreshes every content-type property of the document without showing a window. The
        /// dispatcher must belong to the thread that owns the document, because both the update and
        /// the error dialog are marshalled onto it.
        /// </summary>
        public static void RefreshAllDocumentProperties(Document document, Dispatcher dispatcher)
        {
            // Unlike the Loaded check, this accepts any path that starts with "http", ignoring
            // case.
            if (document.Path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                string documentPath = document.Path;
                string documentName = document.Name;
                KeyValuePairOfstringstring[] propertyValues = null;

                List<string> propertyNames = new List<string>();
                List<MetaProperty> allProperties = new List<MetaProperty>();


                // The COM collection is indexed from 1; a property that throws while being read is
                // left out of both lists, which keeps the names and properties aligned.
                for (int i = 1; i <= document.ContentTypeProperties.Count; i++)
                {
                    try
                    {
                        propertyNames.Add(document.ContentTypeProperties[i].Name);
                        allProperties.Add((MetaProperty)document.ContentTypeProperties[i]);
                    }
                    catch
                    {

                    }
                }

                Action onFinished = () =>
                {
                    UpdateDocumentProperties(allProperties, propertyValues);
                };

                Action<Exception> onError = (ex) =>
                {
                    // Logs the failure and then shows the error dialog on the dispatcher thread.
                    Utils.LogMessage(document.Path, "UNKNOWN", "Word Addin - ThisAddIn", "RefreshDocumentProperties error", ex);
                    new ExceptionWindow(Properties.Resources.SelectDocumentPropertiesWindow_LoadPropertiesError, ex).ShowDialog();
                };

                // This thread is not stored in any field, so nothing aborts it, and the
                // ThreadAbortException handler only covers an abort from elsewhere.
                var t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        using (var client = new WebClient(document.Path, true))
                        {
                            propertyValues = client.DocumentManagementService.GetPropertyValuesForDocument(documentPath, documentName, propertyNames.ToArray());
                            dispatcher.Invoke(onFinished);
                        }
                    }
                    catch (ThreadAbortException)
                    {

                    }
                    catch (Exception ex)
                    {
                        dispatcher.Invoke(onError, ex);
                    }
                }));
                // The worker runs in a single-threaded apartment before it starts.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
        }

        #endregion
    }

}
