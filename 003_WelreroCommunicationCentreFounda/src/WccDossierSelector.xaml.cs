/*
 * Shows the subject dossiers of a portal as a tree: the web at Portal with its document libraries
 * (List, the dossiers) and their folders, as DocumentManagementService.GetPortalStructureNode
 * returns them. The structure is fetched on a background thread and built into TreeViewItems on the UI thread. Each item's header carries
 * the node's Id, Path and WccDossierId in hidden labels and its name in a TextBlock, as
 * WccRelationDossierSelector builds them, so GetDetailsTreeViewItem reads both trees. Selecting a
 * dossier or folder sets SelectedDossier and raises DossierSelectionChanged; selecting a web
 * raises WebSelectionChanged with its url.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Welrero.CommunicationCentre.WebClients;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccDossierSelector : UserControl
    {
        /// <summary>
        /// Worker of the latest load; a new load stops it if it is still running.
        /// </summary>
        private Thread loadThread;

        /// <summary>
        /// Id of the administration whose dossiers are shown, as text; empty shows all.
        /// </summary>
        public string AdministrationIdForFiltering { get; set; }

        /// <summary>
        /// Url of the portal (web) whose dossier structure is shown.
        /// </summary>
        public string Portal { get; set; }

        /// <summary>
        /// The selected dossier, or null when no dossier or folder is selected.
        /// </summary>
        public DossierDetails SelectedDossier { get; private set; }

        /// <summary>
        /// Url of the site collection that hosts the web services.
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// True shows the turning dots while loading, false a plain progress bar.
        /// </summary>
        public bool UseCustomProgressbar { get; set; }

        /// <summary>
        /// Passed to the structure web service calls.
        /// </summary>
        public string UserId { get; set; }

        public WccDossierSelector()
        {
            InitializeComponent();
            UseCustomProgressbar = true;
        }

        #region Events

        public event PortalLoadError PortalLoadError;

        public event PortalError PortalError;

        public event DossierEventHandler DossierSelectionChanged;

        public event EventHandler<SiteEventArgs> WebSelectionChanged;

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the dossier structure of Portal.
        /// </summary>
        public void LoadDossierSelector()
        {
            Load();
        }

        public void SetCulture(string culture)
        {
            try
            {
                Properties.Resources.Culture = new CultureInfo(culture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the data of a tree item from its header. The dossier is the topmost item, from this
        /// one upwards, whose header holds a dossier Id; its name, Id (the document library) and path
        /// are returned. isList is true for the dossier item itself, isFolder for an item below it;
        /// both are false for an item outside any dossier (a web), whose own name is returned.
        /// </summary>
        public static void GetDetailsTreeViewItem(TreeViewItem item, ref string name, ref Guid documentLibraryId, ref Guid dossierId, ref string path, ref bool isList, ref bool isFolder, ref string dossierPath)
        {
            TreeViewItem dossierItem = null;
            for (TreeViewItem current = item; current != null; current = current.Parent as TreeViewItem)
            {
                if (ToGuid(HeaderValue(current, "Dossier")) != Guid.Empty)
                {
                    dossierItem = current;
                }
            }

            path = HeaderValue(item, "Path");
            isList = dossierItem == item;
            isFolder = dossierItem != null && dossierItem != item;
            if (dossierItem != null)
            {
                name = HeaderValue(dossierItem, "Name");
                documentLibraryId = ToGuid(HeaderValue(dossierItem, "Id"));
                dossierId = ToGuid(HeaderValue(dossierItem, "Dossier"));
                dossierPath = HeaderValue(dossierItem, "Path");
            }
            else
            {
                name = HeaderValue(item, "Name");
                documentLibraryId = Guid.Empty;
                dossierId = Guid.Empty;
                dossierPath = string.Empty;
            }
        }

        #endregion

        #region Loading

        private void Load()
        {
            if (loadThread != null && loadThread.IsAlive)
            {
                loadThread.Abort();
            }
            dossierSelector.Items.Clear();
            ShowLoading(true);

            string siteCollectionUrl = SiteCollectionUrl;
            string portal = Portal;
            string userId = UserId;
            Guid administrationId = string.IsNullOrEmpty(AdministrationIdForFiltering) ? Guid.Empty : new Guid(AdministrationIdForFiltering);

            Action<XElement> onLoaded = (XElement structure) =>
            {
                ShowLoading(false);
                if (structure != null)
                {
                    // The web itself becomes the top-level item.
                    AddTreeViewItem(structure, dossierSelector.Items, true);
                }
            };

            Action<Exception> onError = (Exception e) =>
            {
                ShowLoading(false);
                if (PortalLoadError != null)
                {
                    PortalLoadError(this, e);
                }
            };

            loadThread = new Thread(() =>
            {
                try
                {
                    bool maxExceeded;
                    XElement structure;
                    using (var webClient = new WebClient(siteCollectionUrl, true))
                    {
                        structure = webClient.DocumentManagementService.GetPortalStructureNode(out maxExceeded, portal, string.Empty, administrationId, userId);
                    }
                    Dispatcher.Invoke(DispatcherPriority.Normal, onLoaded, structure);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exc)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, onError, new Exception(Properties.Resources.ErrorLoadingDossier + " (" + portal + "): " + exc.Message, exc));
                }
            });
            loadThread.Start();
        }

        private void ShowLoading(bool loading)
        {
            dossierLoadingImg.Visibility = loading && UseCustomProgressbar ? Visibility.Visible : Visibility.Collapsed;
            loadingProgressBar.Visibility = loading && !UseCustomProgressbar ? Visibility.Visible : Visibility.Collapsed;
            dossierSelector.IsEnabled = !loading;
        }

        /// <summary>
        /// Adds an item for the node and, below it, for each of its child elements; only the top
        /// item is expanded.
        /// </summary>
        private static void AddTreeViewItem(XElement node, ItemCollection items, bool expand)
        {
            string name = (string)node.Attribute("Name") ?? string.Empty;
            var item = new TreeViewItem { Uid = name, Header = CreateHeader(node, name), IsExpanded = expand };
            items.Add(item);
            foreach (XElement child in node.Elements())
            {
                AddTreeViewItem(child, item.Items, false);
            }
        }

        private static StackPanel CreateHeader(XElement node, string name)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new Label { Tag = "Id", Content = (string)node.Attribute("Id") ?? string.Empty, Visibility = Visibility.Collapsed });
            header.Children.Add(new Label { Tag = "Path", Content = (string)node.Attribute("Path") ?? string.Empty, Visibility = Visibility.Collapsed });
            header.Children.Add(new Label { Tag = "Dossier", Content = (string)node.Attribute("WccDossierId") ?? string.Empty, Visibility = Visibility.Collapsed });
            var image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            switch (node.Name.LocalName)
            {
                case "List":
                    image.Source = new BitmapImage(new Uri("/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/doclib.gif", UriKind.Relative));
                    break;
                case "Folder":
                    image.Source = new BitmapImage(new Uri("/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/folder.gif", UriKind.Relative));
                    break;
            }
            header.Children.Add(image);
            header.Children.Add(new TextBlock { Tag = "Name", Text = name });
            return header;
        }

        #endregion

        #region Header data

        private static string HeaderValue(TreeViewItem item, string tag)
        {
            var header = item.Header as StackPanel;
            if (header != null)
            {
                foreach (var widget in header.Children)
                {
                    if (widget is Label && tag.Equals(((Label)widget).Tag))
                    {
                        return Convert.ToString(((Label)widget).Content);
                    }
                    if (widget is TextBlock && tag.Equals(((TextBlock)widget).Tag))
                    {
                        return ((TextBlock)widget).Text;
                    }
                }
            }
            return string.Empty;
        }

        private static Guid ToGuid(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid) ? guid : Guid.Empty;
        }

        /// <summary>
        /// Makes a path of the structure, which starts at the server root, a full url on the server
        /// of Portal; a full url stays as it is.
        /// </summary>
        private string ToUrl(string path)
        {
            return new Uri(new Uri(Portal), path).ToString();
        }

        #endregion

        #region Event handling

        private void DossierSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DossierDetails selected = null;
            TreeViewItem item = dossierSelector.SelectedItem as TreeViewItem;
            if (item != null)
            {
                string name = string.Empty, path = string.Empty, dossierPath = string.Empty;
                Guid documentLibraryId = Guid.Empty, dossierId = Guid.Empty;
                bool isList = false, isFolder = false;
                GetDetailsTreeViewItem(item, ref name, ref documentLibraryId, ref dossierId, ref path, ref isList, ref isFolder, ref dossierPath);
                if (isList || isFolder)
                {
                    selected = new DossierDetails(name, dossierId, documentLibraryId, ToUrl(path), ToUrl(dossierPath));
                }
                else if (WebSelectionChanged != null)
                {
                    WebSelectionChanged(this, new SiteEventArgs { Path = ToUrl(path), Id = ToGuid(HeaderValue(item, "Id")) });
                }
            }

            DossierDetails old = SelectedDossier;
            SelectedDossier = selected;
            if (DossierSelectionChanged != null)
            {
                DossierSelectionChanged(this, new DossierArgs(old, selected));
            }
        }

        #endregion
    }
}
