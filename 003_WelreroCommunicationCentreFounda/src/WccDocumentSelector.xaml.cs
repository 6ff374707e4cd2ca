/*
 * Lets the user tick documents of one dossier. Setting SelectedDossier fetches the dossier's
 * contents with DocumentManagementService.GetDossierContents on a background thread and shows
 * them in a WccDossierContentsTreeView with tick boxes. SelectedDocuments turns the ticked items'
 * relative urls (Name attributes joined from the reply's root down) into full urls under the
 * dossier's url.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Welrero.CommunicationCentre.WebClients;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccDocumentSelector : UserControl
    {
        private DossierDetails selectedDossier;

        /// <summary>
        /// Worker of the latest load; selecting another dossier stops it if it is still running.
        /// </summary>
        private Thread loadThread;

        /// <summary>
        /// Url of the site collection that hosts the web services.
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// Passed to the contents web service call.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The dossier whose documents are shown; null shows none.
        /// </summary>
        public DossierDetails SelectedDossier
        {
            get
            {
                return selectedDossier;
            }
            set
            {
                selectedDossier = value;
                LoadDossierContents();
            }
        }

        /// <summary>
        /// The ticked documents of the shown dossier.
        /// </summary>
        public List<DocumentDetails> SelectedDocuments
        {
            get
            {
                var documents = new List<DocumentDetails>();
                if (selectedDossier != null && dossierContentsTreeView.DossierContents != null)
                {
                    foreach (string relativeUrl in dossierContentsTreeView.GetSelectedDocumentRelativeUrls())
                    {
                        documents.Add(new DocumentDetails
                        {
                            Name = relativeUrl.Substring(relativeUrl.LastIndexOf('/') + 1),
                            Url = selectedDossier.DossierPath.TrimEnd('/') + relativeUrl
                        });
                    }
                }
                return documents;
            }
        }

        public WccDocumentSelector()
        {
            InitializeComponent();
        }

        public void SetCulture(string culture)
        {
            try
            {
                Properties.Resources.Culture = new CultureInfo(culture);
                dossierContentsTreeView.searchText.Text = Properties.Resources.Search;
            }
            catch
            {
            }
        }

        private void LoadDossierContents()
        {
            if (loadThread != null && loadThread.IsAlive)
            {
                loadThread.Abort();
            }
            // An empty document clears the tree, so no ticks of an earlier dossier remain.
            dossierContentsTreeView.DossierContents = new XDocument(new XElement("Dossier"));
            if (selectedDossier == null)
            {
                contentsLoadingImg.Visibility = Visibility.Collapsed;
                return;
            }
            contentsLoadingImg.Visibility = Visibility.Visible;

            string siteCollectionUrl = SiteCollectionUrl;
            string dossierUrl = selectedDossier.DossierPath;
            string userId = UserId;

            Action<string> onLoaded = (string contents) =>
            {
                contentsLoadingImg.Visibility = Visibility.Collapsed;
                dossierContentsTreeView.DossierContents = XDocument.Parse(contents);
            };

            Action<string> onError = (string errorMsg) =>
            {
                contentsLoadingImg.Visibility = Visibility.Collapsed;
                MessageBox.Show(Properties.Resources.DossierSelector_ErrorCallingWebservice + ": " + errorMsg);
            };

            loadThread = new Thread(() =>
            {
                try
                {
                    string contents;
                    using (var webClient = new WebClient(siteCollectionUrl, true))
                    {
                        contents = webClient.DocumentManagementService.GetDossierContents(dossierUrl, userId, true);
                    }
                    Dispatcher.Invoke(DispatcherPriority.Normal, onLoaded, contents);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, onError, exc.Message);
                    Utils.LogMessage(siteCollectionUrl, "UNKNOWN", "WccDocumentSelector", "LoadDossierContents: " + Properties.Resources.ErrorLoadingDossier + "(" + dossierUrl + ")", exc);
                }
            });
            loadThread.Start();
        }
    }
}
