/*
 * Shows dossier folder structures as a WPF tree. It keeps an XML mirror of the tree and lets the
 * user add or rename folders through a web service. LoadRelationDossiers fetches the dossiers for
 * an e-mail address on a background thread and hands each structure to the UI thread, where it is
 * appended to the XML document and turned into TreeViewItems. Each item's header StackPanel
 * carries the node's Id, Path and WccDossierId in hidden labels, which later handlers read back to
 * find the matching XML node. Selecting an item builds its context menu and raises
 * DossierSelectionChanged. The add and rename menu items share state with the text box handlers
 * and AddOrEditFolderCompleted through the selectedTreeViewItem, selectedTreeViewItemNode,
 * isInsert and mutationStarted fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccRelationDossierSelector : UserControl
    {
        /// <summary>
        /// Item currently selected in the tree, as tracked by the selection handler; its context
        /// menu is dropped when another item is selected.
        /// </summary>
        private TreeViewItem selectedRelationDossierTvi = null;
        /// <summary>
        /// Relations dossiers
        /// </summary>
        private List<Dictionary<string, Object>> relationDossiers = null;
        /// <summary>
        /// XML mirror of the displayed tree. Handlers look nodes up in it by their Id attribute, so
        /// every item's Id must also exist here.
        /// </summary>
        XmlDocument relationDossierStructure = new XmlDocument();
        /// <summary>
        /// Text of the name box before the current keystroke, saved on KeyDown so KeyUp can undo a
        /// forbidden character.
        /// </summary>
        private string oldTextBoxValue = "";
        /// <summary>
        /// Gets the random temporary Id of the most recently inserted placeholder folder.
        /// </summary>
        private string oldFolderId = "";
        /// <summary>
        /// Tree item and XML node targeted by the pending add or rename, set from the context menu
        /// click and read when the change is persisted.
        /// </summary>
        TreeViewItem selectedTreeViewItem = null;
        XmlNode selectedTreeViewItemNode = null;
        /// <summary>
        /// Header widgets of the item being edited, found by EnableTextBoxWithFocus and used
        /// afterwards to show the result of the web service call.
        /// </summary>
        WccProgressbar folderLoadingImage;
        Image warningImage;
        TextBlock nameTextBlock;
        TextBox nameTextBox;
        /// <summary>
        /// True when the pending change creates a folder and false when it renames one; it is
        /// passed to the service and chooses how the tree is rebuilt.
        /// </summary>
        bool isInsert = false;
        /// <summary>
        /// True from the start of an edit until the change is sent. This stops the Enter key and
        /// the two focus-loss events from each persisting the same change.
        /// </summary>
        bool mutationStarted = false;
        /// <summary>
        /// Worker started by LoadRelationDossiers; AbortThread stops it.
        /// </summary>
        private Thread loadRelationDossiersThread;
        private string _userId = "";

        /// <summary>
        /// ID of administration to filter on. Relation dossier's come from this administration
        /// </summary>
        public Guid AdministrationIdToFilter { get; set; }

        /// <summary>
        /// If true, an item has been selected
        /// </summary>
        public bool ItemSelected { get; set; }

        /// <summary>
        /// Portal we are already in
        /// </summary>
        public string Portal { get; set; }

        /// <summary>
        /// The selected dossier
        /// </summary>
        public DossierDetails SelectedDossier { get; set; }

        /// <summary>
        /// Selected item as string
        /// </summary>
        public string SelectedItem
        {
            get
            {
                // Uid holds the item's Name attribute, so this returns the selected item's name,
                // or an empty string when nothing is selected.
                string uri = string.Empty;
                if (selectedRelationDossierTvi != null)
                {
                    uri = selectedRelationDossierTvi.Uid;
                }
                return uri;
            }
        }

        /// <summary>
        /// Url of Sharepoint site collection were we are in (for example http://sharepoint/sites/dev/)
        /// </summary>
        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// If this is true, party is searched based on the objectname. Otherwise the party is search based on the folder
        /// </summary>
        public bool SearchPartyBasedOnObjectName { get; set; }

        /// <summary>
        /// Passed to every structure and folder web service call made by this control.
        /// </summary>
        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        public WccRelationDossierSelector()
        {
            // InitGui must run after InitializeComponent because it uses the
            // relationDossierSelector tree created from the XAML.
            InitializeComponent();
            InitGui();
        }

        /// <summary>
        /// Abort thread
        /// </summary>
        public void AbortThread()
        {
            // Abort raises a ThreadAbortException in the worker, which LoadRelationDossiers
            // catches so that it stops without reporting an error.
            if (loadRelationDossiersThread != null && loadRelationDossiersThread.IsAlive)
            {
                loadRelationDossiersThread.Abort();
            }
        }

        /// <summary>
        /// Initialize gui
        /// </summary>
        private void InitGui()
        {
            //Prepare a blank structure
            relationDossierStructure.LoadXml("<lists></lists>");
            // Every selection change, including one made by a rebuild that sets IsSelected on a
            // new item, goes through this handler.
            relationDossierSelector.SelectedItemChanged += RelationDossierSelector_SelectedItemChanged;
        }

        /// <summary>
        /// Returns the selected relation dossier detail
        /// </summary>
        public DossierDetail DetermineSelectedRelationDossierDetail()
        {
            DossierDetail dossierDetail = null;

            TreeViewItem selectedTVI = relationDossierSelector.SelectedItem as TreeViewItem;
            Guid dossierId = Guid.Empty;
            string nodePath = string.Empty;
            Guid docLibraryId = Guid.Empty;
            string docLibraryName = string.Empty;
            bool isList = false, isFolder = false;
            string dossierPath = string.Empty;
            if (selectedTVI != null)
            {
                // Fills the locals through the ref arguments from the item's header data.
                WccDossierSelector.GetDetailsTreeViewItem(selectedTVI, ref docLibraryName, ref docLibraryId, ref dossierId, ref nodePath, ref isList, ref isFolder, ref dossierPath);
                // dossierPath must contain a '/', otherwise LastIndexOf returns -1 and Substring
                // throws. This keeps everything up to the last slash, for example "/a/Lib" from
                // "/a/Lib/Doss".
                string RelationDossierPath = dossierPath.Substring(0, dossierPath.LastIndexOf("/"));
                // Takes the part of nodePath below that prefix. With nodePath "/a/Lib/X/Sub" and
                // the prefix "/a/Lib", this gives "X/Sub".
                string strCurrentFolder = nodePath.Substring(RelationDossierPath.Length + 1);

                if (strCurrentFolder.Contains("/"))
                {
                    //Verwijder alles voor de eerste slash en hang het achter dossiername aan.
                    strCurrentFolder = strCurrentFolder.Substring(strCurrentFolder.IndexOf("/"));
                    // Continuing the example, strCurrentFolder is now "/Sub", so nodePath becomes
                    // "/a/Lib/Doss/Sub". A value without a slash, such as "X", leaves nodePath
                    // unchanged.
                    nodePath = dossierPath + strCurrentFolder;
                }
                dossierDetail = new DossierDetail();
                dossierDetail.Name = docLibraryName;
                // The paths are relative, so the site collection URL is put in front of them to
                // make full addresses.
                dossierDetail.Path = SiteCollectionUrl + nodePath;
                dossierDetail.IsRelationDossier = true;
                dossierDetail.DossierId = dossierId;
                dossierDetail.DocumentLibraryId = docLibraryId;
                dossierDetail.Dossierpath = (SiteCollectionUrl + dossierPath);
            }

            return dossierDetail;
        }

        /// <summary>
        /// Add treeviewnode based on XMLnode
        /// XmlNode Attributes
        /// Node | Attribute | Description
        /// Lists Name        Name of portal
        ///       Id          Unique ID from SharePoint of the portal
        ///       Path        Url of the portal
        /// List  Name        Name of doclib
        ///       Id          Unique ID from SharePoint of the doclib
        ///       Path        Url of the doclib
        /// Folder Name       Name of the folder
        ///        Path       Url of the folder
        /// </summary>
        /// <param name="xmlNode">Source xml</param>
        /// <remarks>
        /// A treeviews TreeViewItem has the following arguments
        /// Uid    Xml name of the xml object (X of XmlNode) (e.g Folder)
        /// Id     Unique ID from SharePoint of the doclib or folder
        /// Path   Url of the folder
        /// </remarks>
        private void AddTreeViewNode(XmlNode xmlNode, TreeViewItem TreeViewNodes, TreeView treeView)
        {
            // Builds the items depth-first. Each XML child becomes a TreeViewItem under
            // TreeViewNodes, or directly in treeView when TreeViewNodes is null, so one of the two
            // must be non-null.
            if (xmlNode.HasChildNodes)
            {
                for (int count = 0; count <= xmlNode.ChildNodes.Count - 1; count++)
                {
                    XmlNode childNode = xmlNode.ChildNodes[count];
                    StackPanel folderStackPanel = CreateStackPanel(childNode);
                    bool isSelected = false;
                    // The Selected attribute is a one-time marker. It is removed once it has been
                    // used, so later rebuilds from the same XML do not select this item again.
                    if (childNode.Attributes["Selected"] != null)
                    {
                        isSelected = true;
                        childNode.Attributes.Remove(childNode.Attributes["Selected"]);
                    }

                    // Uid takes the Name attribute, and that value is what SelectedItem returns.
                    // Building an item with IsSelected true raises SelectedItemChanged.
                    TreeViewItem node = new TreeViewItem { Uid = childNode.Attributes["Name"].InnerText, Header = folderStackPanel, IsExpanded = true, IsSelected = isSelected};
                    if (TreeViewNodes == null)
                    {
                        treeView.Items.Add(node);
                    }
                    else
                    {
                        TreeViewNodes.Items.Add(node);
                    }
                    // The new item is passed as the parent, so the whole subtree is built. Every
                    // node is expanded.
                    AddTreeViewNode(childNode, node, treeView);
                }
            }
        }

        /// <summary>
        /// Creates the stackpanel within the treeview item
        /// </summary>
        private StackPanel CreateStackPanel(XmlNode childNode)
        {
            // Every node must carry Name, Id, Path and WccDossierId attributes, otherwise the
            // reads below throw a NullReferenceException.
            string childNodeName = childNode.Name;
            string createdItemName = childNode.Attributes["Name"].InnerText;
            string createdItemId = childNode.Attributes["Id"].InnerText;
            string createdItemPath = childNode.Attributes["Path"].InnerText;
            string createdItemDossier = childNode.Attributes["WccDossierId"].InnerText;

            StackPanel folderStackPanel = new StackPanel();
            folderStackPanel.Orientation = Orientation.Horizontal;
            // These collapsed labels only carry data. Other handlers find them by their Tag ("Id",
            // "Path", "Dossier") to get back to the XML node.
            Label created_Item_ID = new Label { Tag = "Id", Content = createdItemId, Visibility = Visibility.Collapsed };
            Label created_Item_Path = new Label { Tag = "Path", Content = createdItemPath, Visibility = Visibility.Collapsed };
            Label created_Item_Dossier = new Label { Tag = "Dossier", Content = createdItemDossier, Visibility = Visibility.Collapsed };
            TextBox createdItemNameTextbox = new TextBox { Tag = "Name", Text = createdItemName, HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = Visibility.Collapsed };
            // The edit box persists on focus loss and Enter. KeyDown and KeyUp together undo
            // forbidden characters.
            createdItemNameTextbox.LostFocus += NameTextBox_LostFocus;
            createdItemNameTextbox.KeyDown += NameTextBox_KeyDown;
            createdItemNameTextbox.KeyUp += NameTextBox_KeyUp;
            createdItemNameTextbox.LostKeyboardFocus += NameTextBox_LostFocus;
            WccProgressbar loadingIndicatior = new WccProgressbar
            {
                Height = 25,
                Width = 25,
                Visibility = Visibility.Collapsed
            };
            // This warning icon is added after the type icon. EnableTextBoxWithFocus keeps the
            // last Image it finds, so it picks this one.
            Image warningImg = new Image { Source = new BitmapImage(new Uri("/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/warning.gif", UriKind.Relative)), Height = 16, Width = 16, Visibility = Visibility.Collapsed };


            folderStackPanel.Children.Add(created_Item_ID);
            folderStackPanel.Children.Add(created_Item_Path);
            folderStackPanel.Children.Add(created_Item_Dossier);

            Image tempimage = new Image();
            // List nodes get a library icon and Folder nodes a folder icon. Any other element,
            // such as a dossier root, gets an empty Image.
            switch (childNodeName)
            {
                case "List":
                    tempimage.Source = new BitmapImage(new Uri("/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/doclib.gif", UriKind.Relative));
                    break;
                case "Folder":
                    tempimage.Source = new BitmapImage(new Uri("/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/folder.gif", UriKind.Relative));
                    break;
                default:
                    break;
            }
            // The TextBlock shows the name, and the TextBox with the same Tag replaces it while
            // the name is being edited.
            TextBlock textBlockName = new TextBlock { Tag = "Name", Text = createdItemName };

            folderStackPanel.Children.Add(tempimage);
            folderStackPanel.Children.Add(textBlockName);
            folderStackPanel.Children.Add(createdItemNameTextbox);
            folderStackPanel.Children.Add(loadingIndicatior);
            folderStackPanel.Children.Add(warningImg);
            return folderStackPanel;
        }

        /// <summary>
        /// Add a relation dossier
        /// </summary>
        /// <param name="name">Name of the dossier</param>
        /// <param name="dossier">Selected dossier</param>
        public void AddRelationDossier(string name, Dictionary<string, object> dossier)
        {
            // Replaces any earlier list with this single dossier, so the control then shows only
            // this dossier.
            if (relationDossiers != null)
            {
                relationDossiers.Clear();
            }
            else
            {
                relationDossiers = new List<Dictionary<string, object>>();
            }
            relationDossiers.Add(dossier);

            // Clearing the items before loading means the tree stays empty if the service returns
            // no structure or the call fails.
            relationDossierSelector.Items.Clear();

            // dossier["Id"] must be a Guid. The cast is outside the try block, so a bad value is
            // not logged or wrapped.
            Guid newRelationDossierId = (Guid)dossier["Id"];
            try
            {
                using (var webClient = new WebClient(SiteCollectionUrl, true))
                {
                    XElement dossierXml = webClient.DocumentManagementService.GetPortalStructureDossierNode(SiteCollectionUrl, newRelationDossierId, AdministrationIdToFilter, UserId);
                    if (dossierXml != null)
                    {
                        // Replaces the whole XML document with this dossier's structure, so it no
                        // longer has the <lists> root prepared by InitGui. This call runs on the
                        // UI thread.
                        relationDossierStructure.LoadXml(dossierXml.ToString());
                        AddTreeViewNode(relationDossierStructure, null, relationDossierSelector);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogMessage(SiteCollectionUrl, "UNKNOWN", "DossierSelectionFunction", "AddRelationDossier: " + Properties.Resources.ErrorLoadingDossier + "(" + name + ", " + newRelationDossierId.ToString() + ")", e);
                // Every failure is logged and then rethrown to the caller, wrapped in an exception
                // that gives the dossier name and Id.
                throw new Exception(Properties.Resources.ErrorLoadingDossier + " (" + name + ", " + newRelationDossierId.ToString() + "): " + e.Message, e);
            }
        }

        /// <summary>
        /// Checks which folder name should be edited
        /// </summary>
        /// <param name="isFolderAdded">a new folder is created = true, existing folder is edited = false</param>
        private void PrepareAddOrEditFolder(bool isFolderAdded)
        {
            // Reads the selected item's Id, Path and WccDossierId from its hidden header labels.
            string createdItemId = "";
            string path = string.Empty;
            string dossierId = "";
            // Marks an edit as pending, so the next Enter or focus loss in the name box persists
            // it.
            mutationStarted = true;
            //Find Id and path via panel.
            foreach (var widget in ((StackPanel)selectedTreeViewItem.Header).Children)
            {
                if (widget is Label)
                {
                    Label control = (Label)widget;
                    if (control.Tag.ToString() == "Id")
                    {
                        createdItemId = control.Content.ToString();
                    }
                    else if (control.Tag.ToString() == "Path")
                    {
                        path = control.Content.ToString();
                    }
                    else if (control.Tag.ToString() == "Dossier")
                    {
                        dossierId = control.Content.ToString();
                    }
                }
            }

            //Find the corresponding XML node
            selectedTreeViewItemNode = relationDossierStructure.SelectSingleNode("//*[@Id='" + createdItemId + "']");
            // selectedTreeViewItemNode is the clicked node. For an insert it becomes the parent of
            // the new folder, for a rename it is the folder itself. If no node has this Id it is
            // null and the code below throws.
            isInsert = isFolderAdded;
            TreeViewItem focusedItem = selectedTreeViewItem;
            if (isInsert)
            {
                //Make new Xml item
                XmlElement newNode = relationDossierStructure.CreateElement("Folder");

                // Create the name attribute
                XmlAttribute nameAttribute = relationDossierStructure.CreateAttribute("Name");
                // A placeholder folder with the default name "Nieuwe map" and a random Id is shown
                // until the service returns the real node.
                nameAttribute.Value = "Nieuwe map";
                newNode.Attributes.Append(nameAttribute);

                // Create the ID attribute
                XmlAttribute idAttribute = relationDossierStructure.CreateAttribute("Id");
                idAttribute.Value = oldFolderId = Guid.NewGuid().ToString();
                newNode.Attributes.Append(idAttribute);

                // Create the path attribute
                XmlAttribute pathAttribute = relationDossierStructure.CreateAttribute("Path");
                pathAttribute.Value = path + "/Nieuwe map";
                newNode.Attributes.Append(pathAttribute);

                // Create the dossier id attribute
                XmlAttribute dossierIdAttribute = relationDossierStructure.CreateAttribute("WccDossierId");
                dossierIdAttribute.Value = dossierId;
                newNode.Attributes.Append(dossierIdAttribute);

                // The placeholder goes first, so it matches Items[0] after the rebuild below.
                if (selectedTreeViewItemNode.HasChildNodes)
                {
                    //Folders are ordered, so insert at right place
                    selectedTreeViewItemNode.InsertBefore(newNode, selectedTreeViewItemNode.FirstChild);
                }
                else
                {
                    //It is first in folder
                    selectedTreeViewItemNode.AppendChild(newNode);
                }

                // Rebuilds the clicked item's children from the updated XML, so the placeholder
                // appears as a normal item.
                selectedTreeViewItem.Items.Clear();
                AddTreeViewNode(selectedTreeViewItemNode, selectedTreeViewItem, null);
                //Get the new created stackpanel
                focusedItem = selectedTreeViewItem.Items[0] as TreeViewItem;
            }
            selectedTreeViewItem.ExpandSubtree();
            // For a rename, the clicked item itself is put into edit mode. For an insert, the new
            // placeholder item is.
            EnableTextBoxWithFocus(focusedItem);
        }

        /// <summary>
        /// Enables a textbox within a treeviewitem and sets focus on it
        /// </summary>
        /// <param name="item">TreeViewItem that should get Focus</param>
        private void EnableTextBoxWithFocus(TreeViewItem item)
        {
            // Selecting the item raises the selection handler, which replaces its context menu.
            item.IsSelected = true;
            foreach (var widget in ((StackPanel)item.Header).Children)
            {
                // Stores the edit box, label, progress bar and warning icon of this item in fields
                // for AddOrEditFolderCompleted. When an item has two Images, the last one wins,
                // and that is the warning icon.
                if (widget is TextBox && (widget as TextBox).Tag.ToString() == "Name")
                {
                    nameTextBox = (widget as TextBox);
                }
                else if (widget is TextBlock && (widget as TextBlock).Tag.ToString() == "Name")
                {
                    nameTextBlock = (widget as TextBlock);
                }
                else if (widget is WccProgressbar)
                {
                    folderLoadingImage = (widget as WccProgressbar);
                }
                else if (widget is Image)
                {
                    warningImage = (widget as Image);
                }
            }
            nameTextBox.Visibility = Visibility.Visible;
            nameTextBlock.Visibility = Visibility.Collapsed;
            nameTextBox.Focus();
            nameTextBox.SelectAll();
        }

        private void PersistFolderChange(string newName)
        {
            // Cleared before anything else, so that a second trigger, such as LostKeyboardFocus
            // after Enter, does not send the change again.
            mutationStarted = false;
            string dossierPath = "";
            Guid folderId = Guid.Empty;
            // folderId stays empty when the target is a library or dossier root, and then the
            // service works on the root itself.
            if (selectedTreeViewItemNode.Name == "Folder")
            {
                folderId = new Guid(selectedTreeViewItemNode.Attributes["Id"].Value);
            }

            //find the parent dossier via the xmltree, so we can acces its Path and Id
            var doclibOrDossierXmlNode = selectedTreeViewItemNode;
            // Walks up past Folder elements to the nearest library or dossier node, which holds
            // the Path and WccDossierId the service needs. For example, Dossier > Folder A >
            // Folder B ends at Dossier.
            while(doclibOrDossierXmlNode.Name == "Folder")
            {
                doclibOrDossierXmlNode = doclibOrDossierXmlNode.ParentNode;
            }

            dossierPath = doclibOrDossierXmlNode.Attributes["Path"].Value;
            Guid dossierId = new Guid(doclibOrDossierXmlNode.Attributes["WccDossierId"].Value);

            string webserviceResult = null;
            try
            {
                using (var WCCSearchClient = new WebClient(SiteCollectionUrl, true))
                {
                    // For an insert, newName is the name for the new child of folderId. For a
                    // rename, it is the new name of folderId.
                    webserviceResult = WCCSearchClient.DocumentManagementService.AddOrEditFolder(SiteCollectionUrl, dossierPath, dossierId, folderId, newName, isInsert, UserId);
                    //result must be returned via a callback by the WS, but for now it is directly read.
                    AddOrEditFolderCompleted(webserviceResult);
                }
            }
            catch (Exception exc)
            {
                // Errors from the call and from handling its result in AddOrEditFolderCompleted
                // both end here. The user sees a message and the item stays selected.
                MessageBox.Show(Properties.Resources.DossierSelector_ErrorCallingWebservice + ": " + exc.Message);
                return;
            }

            selectedTreeViewItem.IsSelected = false;
        }

        /// <summary>
        /// Recursively sorts the Foldertree
        /// </summary>
        /// <param name="node">Root-node in which to sort</param>
        private static void SortElements(XmlNode node)
        {
            // Bubble sort of the direct children of node only, by Name and ignoring case. For
            // example, "b", "A" becomes "A", "b". The loop repeats until a pass makes no swap.
            bool swapping = true;
            while (swapping)
            {
                swapping = false;
                for (int i = 1; i < node.ChildNodes.Count; i++)
                {
                    if (string.Compare(node.ChildNodes[i].Attributes["Name"].Value, node.ChildNodes[i - 1].Attributes["Name"].Value, true) < 0)
                    {
                        // InsertBefore with a node that is already a child moves it, so this swaps
                        // the two neighbours.
                        node.InsertBefore(node.ChildNodes[i], node.ChildNodes[i - 1]);
                        swapping = true;
                    }
                }
            }
        }

        private TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Climbs the visual tree from the clicked element, such as a TextBlock in a header, to
            // the TreeViewItem that contains it. It returns null when the click is outside any
            // item.
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        #region Public methods

        /// <summary>
        /// Laad de relatiedossiers bij gegeven mail address
        /// </summary>
        public void LoadRelationDossiers(string emailAddress, string siteCollectionUrl, string userId)
        {
            // The three callbacks below run on the UI thread through Dispatcher.Invoke, because
            // only that thread may touch the tree and the loading indicator.
            Action onFinished = new Action(() =>
            {
                relationDossierLoadingImg.Visibility = Visibility.Hidden;
            });

            Action<XElement> onDossier = new Action<XElement>((XElement dossier) =>
            {
                if (dossier != null && dossier.HasAttributes)
                {
                    // The structure is parsed into its own document and then imported into
                    // relationDossierStructure. The import is needed before it can be appended to
                    // another document.
                    XmlDocument iDossier = new XmlDocument();
                    iDossier.LoadXml(dossier.ToString());
                    XmlNode newNode = relationDossierStructure.ImportNode(iDossier.FirstChild, true);
                    // Appends under the document's first child, the <lists> root that
                    // LoadRelationDossiers prepares before each load.
                    relationDossierStructure.FirstChild.AppendChild(newNode);
                    // Passing the whole document makes the dossier element itself a top-level
                    // item.
                    AddTreeViewNode(iDossier, null, relationDossierSelector);
                }
            });

            Action<string> onError = new Action<string>((string errorMsg) =>
            {
                Exception eToReturn = new Exception(errorMsg);
                relationDossierLoadingImg.Visibility = Visibility.Hidden;
                // Load errors reach the host through PortalLoadError on the UI thread. The worker
                // then goes on with the next dossier.
                OnPortalLoadError(eToReturn);
            });

            if (string.IsNullOrEmpty(emailAddress))
            {
                // Thrown for both null and empty input, before the tree is cleared or a thread is
                // started.
                throw new ArgumentNullException("emailAddress");
            }

            // A worker of an earlier load is stopped first, so only this load fills the list and the tree.
            AbortThread();
            relationDossierSelector.Items.Clear();
            relationDossierStructure.LoadXml("<lists></lists>");
            relationDossierLoadingImg.Visibility = Visibility.Visible;

            ThreadStart threadStart = new ThreadStart(() =>
            {
                // This list field is written by the worker thread and also read by
                // AddRelationDossier on the UI thread.
                relationDossiers = null;
                try
                {
                    using (var webClient = new WebClient(SiteCollectionUrl, true))
                    {
                        // The client is built from the SiteCollectionUrl property, while the
                        // service and log calls below use the siteCollectionUrl argument.
                        relationDossiers = webClient.CoreService.GetDossiersFromPartyEmailAddress(emailAddress, AdministrationIdToFilter, SearchPartyBasedOnObjectName).ToList();
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort ends the worker without running any UI callback, so the loading
                    // indicator is left as it is.
                    return;
                }
                catch (Exception exc)
                {
                    // Dispatcher.Invoke blocks the worker until the UI thread has run the
                    // callback.
                    Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.ErrorLoadingDossier + "(" + emailAddress + ": " + exc.Message);
                    Utils.LogMessage(siteCollectionUrl, "UNKNOWN", "DossierSelectionFunction", "LoadRelationDossiers: " + Properties.Resources.ErrorLoadingDossier + "(emailAdres:" + emailAddress + ",adminId " + (AdministrationIdToFilter != Guid.Empty ? AdministrationIdToFilter.ToString() : "-") + ")", exc);
                }

                // This stays null only when the list call failed. In that case onError has already
                // hidden the indicator and onFinished is not called.
                if (relationDossiers != null)
                {
                    foreach (var iDossier in relationDossiers)
                    {
                        var dossierId = (Guid)iDossier["Id"];
                        try
                        {
                            using (var webClient = new WebClient(SiteCollectionUrl, true))
                            {
                                // Each dossier's structure is fetched on its own. A failure is
                                // reported and logged, and the loop goes on with the next dossier.
                                XElement dossierXml = webClient.DocumentManagementService.GetPortalStructureDossierNode(siteCollectionUrl, dossierId, AdministrationIdToFilter, userId);
                                Dispatcher.Invoke(DispatcherPriority.Normal, onDossier, dossierXml);
                            }
                        }
                        catch (Exception exc)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, onError, Properties.Resources.ErrorLoadingDossier + " - " + iDossier["Name"] + ": " + exc.Message);
                            Utils.LogMessage(siteCollectionUrl, "UNKNOWN", "DossierSelectionFunction", "LoadRelationDossiers: " + Properties.Resources.ErrorLoadingDossier + "(" + dossierId.ToString() + ")", exc);
                        }
                    }
                    Dispatcher.Invoke(DispatcherPriority.Normal, onFinished);
                }
            });

            loadRelationDossiersThread = new Thread(threadStart);
            loadRelationDossiersThread.Start();
        }

        /// <summary>
        /// convert dossierPath to URI
        /// </summary>
        private string GetUriDossier(string path)
        {
            String uriDossier = path;
            String servername = Portal;
            // Controle op protocol 
            if (!servername.StartsWith("http") && !servername.StartsWith("https://"))
            {
                servername = "http://" + servername;
            }
            int corr = servername.StartsWith("https://") ? 8 : 7;
            int slash = servername.IndexOf('/', corr);
            if (slash != -1)
            {
                servername = servername.Remove(slash);
            }
            if (!(uriDossier.ToLowerInvariant().StartsWith(servername.ToLowerInvariant())))
            {
                uriDossier = servername + uriDossier;
            }
            return uriDossier;
        }

        #endregion

        #region Events

        /// <summary>
        /// Portal failed to load 
        /// </summary>
        public event PortalLoadError PortalLoadError;

        /// <summary>
        /// Call function PortalLoadError
        /// </summary>
        protected virtual void OnPortalLoadError(Exception e)
        {
            // Raised on the UI thread, because the loader reaches it through Dispatcher.Invoke.
            if (PortalLoadError != null)
            {
                PortalLoadError(this, e);
            }
        }

        /// <summary>
        /// Event fired when dossier selection changed 
        /// </summary>
        public event DossierEventHandler DossierSelectionChanged;

        /// <summary>
        /// Call function DossierSelectionChanged
        /// </summary>
        protected virtual void OnDossierSelectionChanged(DossierArgs e)
        {
            // Raised from the selection handler with the old and new dossier details. Both are
            // null when the selection is cleared or has no dossier Id.
            if (DossierSelectionChanged != null)
            {
                DossierSelectionChanged(this, e);
            }
        }

        #endregion Events

        #region RelationDossier event handling

        /// <summary>
        /// DossierSelector_SelectedItemChanged
        /// </summary>
        public void RelationDossierSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (selectedRelationDossierTvi != null)
            {
                //Remove older contextMenu, so the remove option is only visable with the selected dossier
                selectedRelationDossierTvi.ContextMenu = null;
            }

            selectedRelationDossierTvi = relationDossierSelector.SelectedItem as TreeViewItem;

            ItemSelected = selectedRelationDossierTvi != null;
            if (selectedRelationDossierTvi != null)
            {
                bool treeItemIsFolder = false;

                foreach (var widget in ((StackPanel)selectedRelationDossierTvi.Header).Children)
                {
                    if (widget is Label)
                    {
                        Label control = (Label)widget;
                        if (control.Tag.ToString() == "Id")
                        {
                            // Finds this item's XML node by the Id in its hidden label. Only
                            // Folder elements can be renamed, so the rename entry is added only
                            // for them.
                            var selectedXmlNode = relationDossierStructure.SelectSingleNode("//*[@Id='" + control.Content.ToString() + "']");
                            if (selectedXmlNode != null && selectedXmlNode.Name == "Folder")
                            {
                                treeItemIsFolder = true;
                            }
                            break;
                        }
                    }
                }

                //Make a context menu
                ContextMenu contextMenu = new ContextMenu();
                MenuItem MenuItem_Remove = new MenuItem();
                MenuItem_Remove.Header = Properties.Resources.WccRelationDossierSelector_DeselectRelationDossier;
                MenuItem_Remove.Click += new RoutedEventHandler(DeselectDossierItem_Click);
                contextMenu.Items.Add(MenuItem_Remove);

                MenuItem MenuItem_AddFolder = new MenuItem();
                MenuItem_AddFolder.Header = Properties.Resources.WccRelationDossierSelector_AddFolder;
                MenuItem_AddFolder.Click += new RoutedEventHandler(AddFolder_Click);
                contextMenu.Items.Add(MenuItem_AddFolder);
                if (treeItemIsFolder)
                {
                    MenuItem MenuItem_rename = new MenuItem();
                    MenuItem_rename.Header = Properties.Resources.WccRelationDossierSelector_EditFolderName;
                    MenuItem_rename.Click += new RoutedEventHandler(RenameFolder_Click);
                    contextMenu.Items.Add(MenuItem_rename);
                }
                selectedRelationDossierTvi.ContextMenu = contextMenu;

                // Read info of the treeviewitem
                Guid docLibraryId = Guid.Empty;
                string docLibraryName = string.Empty;
                Guid dossierId = Guid.Empty;
                string dossierPath = string.Empty;
                bool isDocLib = false;
                string nodePath = string.Empty;

                // Reads the item's header data through the ref arguments. A Guid.Empty dossierId
                // means the item has no dossier.
                WccDossierSelector.GetDetailsTreeViewItem(selectedRelationDossierTvi, ref dossierPath, ref docLibraryId, ref dossierId, ref docLibraryName, ref isDocLib, ref treeItemIsFolder, ref nodePath);

                // document id is onbekend als niet gevonden
                if (dossierId != Guid.Empty)
                {
                    // Maak dossier van relatiedossier
                    DossierDetails selected = new DossierDetails(dossierPath, dossierId, docLibraryId, GetUriDossier(docLibraryName), GetUriDossier(nodePath));

                    // Sla dit dossier op als zijnde het geselecteerde dossier
                    SelectedDossier = selected;

                    // Haal het oude geselecteerde relatiedossier op
                    TreeViewItem oldTVI = e.OldValue as TreeViewItem;
                    DossierDetails oldSelected = null;
                    if (oldTVI != null)
                    {
                        // Haal de details op van het update relatie dossier
                        Guid docLibraryIdOld = Guid.Empty;
                        string docLibraryNameOld = string.Empty;
                        Guid dossierIdOld = Guid.Empty;
                        string nodePathOld = string.Empty;

                        // The previous item's details are read the same way, so the host gets both
                        // the old and the new dossier.
                        WccDossierSelector.GetDetailsTreeViewItem(oldTVI, ref nodePathOld, ref docLibraryIdOld, ref dossierIdOld, ref docLibraryNameOld, ref isDocLib, ref treeItemIsFolder, ref nodePath);

                        // document id is onbekend als niet gevonden
                        if (dossierIdOld != Guid.Empty)
                        {
                            // Maak dossier van relatiedossier
                            oldSelected = new DossierDetails(nodePathOld, dossierIdOld, docLibraryIdOld, GetUriDossier(docLibraryNameOld), GetUriDossier(nodePath));
                        }
                    }

                    // Geef een gebeurtenis door dat het geselecteerd dossier is veranderd
                    OnDossierSelectionChanged(new DossierArgs(oldSelected,selected));
                }
                else
                {
                    SelectedDossier = null;
                    OnDossierSelectionChanged(new DossierArgs(null, null));
                }
            }
            else
            {
                SelectedDossier = null;
                OnDossierSelectionChanged(new DossierArgs(null, null));
            }
        }
        private void DeselectDossierItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu's PlacementTarget is the item it was opened on. Clearing its selection
            // raises the selection handler, which reports a null dossier.
            TreeViewItem control = (TreeViewItem)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            control.ContextMenu = null;
            control.IsSelected = false;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            // Records which item the new folder goes under before the edit is prepared.
            selectedTreeViewItem = (TreeViewItem)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            PrepareAddOrEditFolder(true);
        }
        private void RenameFolder_Click(object sender, RoutedEventArgs e)
        {
            // Records which folder is renamed. The rename entry is only offered for Folder items.
            selectedTreeViewItem = (TreeViewItem)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            PrepareAddOrEditFolder(false);
        }

        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string newName = ((TextBox)sender).Text;
            // An empty name is ignored and the edit stays pending. Focus loss only persists while
            // an edit is pending.
            if (!string.IsNullOrEmpty(newName) && mutationStarted)
            {
                PersistFolderChange(newName);
            }
        }

        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Saves the text as it was before the keystroke, for the check in KeyUp.
            oldTextBoxValue = ((TextBox)sender).Text;
        }

        private void NameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (e.Key == Key.Return && mutationStarted)
            {
                PersistFolderChange(((TextBox)sender).Text);
            }
            else
            {
                // When the new text holds a forbidden character, the whole text is put back as it
                // was before the keystroke. For example, typing '#' after "Map" gives "Map" again
                // with the caret at the end.
                char[] notallowedChars = { '#', '%', '*', ':', '<', '>', '?', '\\', '/', '{', '}', '|', '\"', '&', '\t', '~' };
                if (txt.Text.IndexOfAny(notallowedChars) > -1)
                {
                    txt.Text = oldTextBoxValue;
                    txt.CaretIndex = txt.Text.Length;
                }
            }
        }

        private void WccDossierTreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Give focus to the TreeViewItem when the right mouse button is pressed.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                // In WPF a TreeViewItem becomes selected when it gets focus, so a right-click
                // selects the item and the selection handler builds its context menu. Marking the
                // event handled stops other handling of the click.
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        private void AddOrEditFolderCompleted(string webserviceResult)
        {
            try
            {
                // These two exact strings are error answers from the service. Any other result
                // must be XML for the updated node, or LoadXml throws into PersistFolderChange's
                // catch.
                if (!webserviceResult.Equals("Path too long") && !webserviceResult.Equals("FileName too long"))
                {
                    XmlNode parentNode = selectedTreeViewItemNode.ParentNode;
                    XmlDocument iDossier = new XmlDocument();
                    iDossier.LoadXml(webserviceResult);

                    XmlNode newNode = relationDossierStructure.ImportNode(iDossier.FirstChild, true);
                    // Puts the service's node in place of the targeted node. For an insert, that
                    // is the clicked parent with its new child. For a rename, it is the renamed
                    // folder.
                    parentNode.ReplaceChild(newNode, selectedTreeViewItemNode);
                    if (!isInsert)
                    {
                        //it was a rename, so we need to sort
                        SortElements(parentNode);
                    }

                    //Load on UI
                    if (isInsert)
                    {
                        //addded
                        relationDossierSelector.SelectedItemChanged -= RelationDossierSelector_SelectedItemChanged;
                        // The handler is detached while the items are cleared. Removing the
                        // selected item would otherwise raise a selection change that drops the
                        // context menu and reports a null dossier to the host.
                        selectedTreeViewItem.Items.Clear();
                        relationDossierSelector.SelectedItemChanged += RelationDossierSelector_SelectedItemChanged;
                        // Rebuilds the clicked item's children from the children of the returned
                        // node.
                        AddTreeViewNode(newNode, selectedTreeViewItem, null);
                    }
                    else
                    {
                        //Renamed
                        TreeViewItem parentTreeViewItem = (TreeViewItem)selectedTreeViewItem.Parent;
                        relationDossierSelector.SelectedItemChanged -= RelationDossierSelector_SelectedItemChanged;
                        parentTreeViewItem.Items.Clear();
                        relationDossierSelector.SelectedItemChanged += RelationDossierSelector_SelectedItemChanged;
                        AddTreeViewNode(newNode.ParentNode, parentTreeViewItem, null);
                    }

                    //turn textbox off
                    warningImage.Visibility = Visibility.Collapsed;
                    nameTextBox.Background = null;
                    nameTextBox.BorderThickness = new Thickness(1);
                }
                else
                {
                    // Sets the edit back to pending, so the user can shorten the name and press
                    // Enter again. The red border and warning icon stay until a later call
                    // succeeds.
                    mutationStarted = true;
                    warningImage.Visibility = Visibility.Visible;
                    nameTextBox.BorderBrush = Brushes.Red;
                    nameTextBox.BorderThickness = new Thickness(2);
                    if (webserviceResult.Equals("Path too long"))
                    {
                        warningImage.ToolTip = Properties.Resources.DossierSelector_UrlPathLengthError;
                    }
                    else
                    {
                        warningImage.ToolTip = Properties.Resources.DossierSelector_FileNameLengthError;
                    }
                }
            }
            finally
            {
                // Runs whatever the outcome, so the progress bar is hidden and the tree is usable
                // again even if handling the result throws.
                folderLoadingImage.Visibility = Visibility.Collapsed;
                relationDossierSelector.IsEnabled = true;
            }
        }

        #endregion
    }
}
