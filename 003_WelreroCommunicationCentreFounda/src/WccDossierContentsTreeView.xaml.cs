/*
 * Shows a case-file XML document in a tree, lets users tick items, and filters the tree by
 * keywords on a background thread. The caller assigns DossierContents, which stays the master
 * copy: ticks are written to it, and both the first binding and every search build a fresh parsed
 * copy of it as the tree's data context. Ticked items are read back from the master as
 * slash-joined paths of Name attributes. SetSelectedItem walks the generated tree containers to
 * select an item by its Path attribute.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Properties;
using Welrero.CommunicationCentre.Utilities;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccDossierContentsTreeView : UserControl
    {
        /// <summary>
        /// Term of the last finished search; it starts as null, so even an empty first search
        /// differs from it and runs.
        /// </summary>
        private string previousSearchTerm;
        private XDocument _dossierContents;

        /// <summary>
        /// Worker of the latest search; a newer keystroke stops it if it is still running.
        /// </summary>
        private Thread searchThread;

        public XDocument DossierContents
        {
            get
            {
                return _dossierContents;
            }
            set
            {
                _dossierContents = value;
                // Rebinds at once, so the tree shows the new document unfiltered even if search
                // text is still in the box.
                BindDataToTreeView();
            }
        }

        /// <summary>
        /// Copy shown by the tree; the checkbox binding is one-way, so the tree never writes to it.
        /// </summary>
        private XDocument FilteredContents { get; set; }

        public bool MatchAllKeywords { get; set; }

        public bool ShowCheckBoxes { get; set; }

        public string TextField { get; set; }

        public string ValueField { get; set; }

        public WccDossierContentsTreeView()
        {
            this.InitializeComponent();
            InitGui();
        }

        public event EventHandler CheckedChanged;

        public event EventHandler SelectedItemChanged;

        protected virtual void OnCheckedChanged(RoutedEventArgs e)
        {
            // The routed arguments of the click are passed on as plain EventArgs.
            if (CheckedChanged != null)
            {
                CheckedChanged(this, e);
            }
        }

        protected virtual void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, e);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            OnSelectedItemChanged(e);
        }

        private void InitGui()
        {
            this.searchText.Text = Properties.Resources.Search;
        }

        private void BindDataToTreeView()
        {
            // Parsing the text form gives a separate document, so the view never shares nodes with
            // DossierContents.
            FilteredContents = XDocument.Parse(DossierContents.ToString());
            treeView.DataContext = FilteredContents;
        }

        public List<string> GetSelectedDocumentRelativeUrls()
        {
            List<string> selectedDocumentRelativeUrls = new List<string>();
            // Reads the master copy, where clicks are stored, so ticks made while a filter is
            // shown are counted too.
            foreach (var item in DossierContents.Root.Descendants())
            {
                var isCheckedAttribute = item.Attribute("IsChecked");
                // Only the exact text "true" counts; any other value, or a missing attribute,
                // leaves the item out.
                if (isCheckedAttribute != null && isCheckedAttribute.Value == "true")
                {
                    var document = item.Attribute("Name").Value;
                    XElement parentNode = item.Parent;
                    // Prefixes each ancestor's Name until an ancestor has no Name or the root is
                    // passed; e.g. item b.pdf under folder A under a root without Name yields
                    // /A/b.pdf.
                    while (parentNode != null && parentNode.Attribute("Name") != null)
                    {
                        document = parentNode.Attribute("Name").Value + '/' + document;
                        parentNode = parentNode.Parent;
                    }
                    selectedDocumentRelativeUrls.Add('/' + document);
                }
            }

            return selectedDocumentRelativeUrls;
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = this.searchTextBox.Text.Trim();
            // Only one search runs at a time: a worker from an earlier keystroke that is still
            // running is stopped first.
            if (searchThread != null && searchThread.IsAlive)
            {
                searchThread.Abort();
            }

            Action onStart = () =>
            {
                this.searchTextBox.IsEnabled = false;
                this.treeView.IsEnabled = false;
            };

            Action<XDocument> onSearched = (XDocument hierarchy) =>
            {
                treeView.DataContext = hierarchy;

                // Recorded only when a search finishes, so a stopped search leaves the old term in
                // place.
                previousSearchTerm = searchTerm;
                treeView.IsEnabled = true;
                searchTextBox.IsEnabled = true;
                searchTextBox.Focus();
            };

            ThreadStart searchDelegate = new ThreadStart(() =>
            {
                // Skips the work when the trimmed text equals the last finished search, e.g. after
                // typing a trailing space.
                if (searchTerm != this.previousSearchTerm)
                {
                    // Waits 500 ms before touching the UI, so during a burst of typing each worker
                    // is stopped in its wait and only the last keystroke's search runs.
                    Thread.Sleep(500);

                    // UI changes go through Dispatcher.Invoke because this runs on the worker;
                    // disabling the tree also shows the progress bar through its XAML trigger.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onStart);

                    // Filtering runs on the worker and reads DossierContents and the option
                    // properties from there.
                    XDocument hierarchy = FilterTreeHierarchically(searchTerm);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, onSearched, hierarchy);
                }
            });

            searchThread = new Thread(searchDelegate);
            searchThread.Start();
        }

        public void SetSelectedItem(string valuePathToSelect)
        {
            TreeViewItem itemToSelect = SearchNodeInTreeView(treeView, valuePathToSelect);
            if (itemToSelect != null)
            {
                itemToSelect.IsSelected = true;
            }
            else
            {
                // When nothing matches, the current selection is cleared instead. The container
                // lookup walks the generated containers at every level, so nested selections are
                // found too.
                if (treeView.SelectedItem != null)
                {
                    XElement selectedItem = treeView.SelectedItem as XElement;
                    TreeViewItem selectedTreeViewItem = FindContainer(treeView, selectedItem);
                    if (selectedTreeViewItem != null)
                    {
                        selectedTreeViewItem.IsSelected = false;
                    }
                }
            }
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                return container;
            }

            foreach (var child in parent.Items)
            {
                ItemsControl childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as ItemsControl;
                if (childContainer != null)
                {
                    TreeViewItem found = FindContainer(childContainer, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private XDocument FilterTreeHierarchically(string keyword)
        {
            XmlDocument hierarchy = new XmlDocument();
            // Built from the master copy each time, so filters never stack and the current ticks
            // are included.
            hierarchy.LoadXml(DossierContents.ToString());
            // An empty term returns an unfiltered copy.
            if (keyword != "")
            {
                // Splits on spaces and drops empty parts: "tax  2020" gives two keywords.
                string[] keywords = keyword.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                List<XmlNode> foundNodes = new List<XmlNode>();
                SearchXmlOptions option = new SearchXmlOptions();
                option.ExpandedNodeField = "IsExpanded";
                option.MatchAllKeywords = this.MatchAllKeywords;
                option.PathSeparator = '/';
                // Attribute names default to Name and Id when not set.
                option.TextField = this.TextField ?? "Name";
                option.ValueField = this.ValueField ?? "Id";
                // Runs on the XmlDocument in place; foundNodes is not used further, and the
                // changed document is reparsed into an XDocument below.
                Common.SearchXmlRecursively(hierarchy.DocumentElement, keywords, out foundNodes, option);
            }

            return XDocument.Parse(hierarchy.OuterXml);
        }

        /// <summary>
        /// Depth-first search over generated containers for an item whose Path attribute equals the
        /// given text exactly. Items without Path are neither matched nor descended into, and items
        /// whose container has not been generated yet are skipped.
        /// </summary>
        public static TreeViewItem SearchNodeInTreeView(ItemsControl itemsControl, string valuePathToMatch)
        {
            TreeViewItem foundTreeViewItem = null;
            foreach (var item in itemsControl.Items)
            {
                if (item is XElement)
                {
                    DependencyObject treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                    XAttribute pathAttribute = (item as XElement).Attribute("Path");
                    if (pathAttribute != null)
                    {
                        if (pathAttribute.Value == valuePathToMatch)
                        {
                            foundTreeViewItem = treeViewItem as TreeViewItem;
                        }
                        else
                        {
                            if ((item as XElement).HasElements && treeViewItem != null)
                            {
                                TreeViewItem treeViewItemToExpand = treeViewItem as TreeViewItem;
                                bool isExpanded = treeViewItemToExpand.IsExpanded;
                                // Expanding and calling UpdateLayout makes the child containers
                                // exist so the recursive call can find them; the old state is
                                // restored when the branch has no match, so only the branches
                                // leading to a found item stay open.
                                treeViewItemToExpand.IsExpanded = true;
                                treeViewItemToExpand.UpdateLayout();
                                foundTreeViewItem = SearchNodeInTreeView(treeViewItem as TreeViewItem, valuePathToMatch);
                                if (foundTreeViewItem == null)
                                {
                                    treeViewItemToExpand.IsExpanded = isExpanded;
                                    treeViewItemToExpand.UpdateLayout();
                                }
                            }
                        }
                    }
                }

                if (foundTreeViewItem != null)
                {
                    break;
                }
            }

            return foundTreeViewItem;
        }

        private void TreeViewCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var businessObjectId = (sender as CheckBox).Tag as string;
            // Toggles by Id in the master copy, searching only elements named Item; the first
            // element with that Id wins.
            var checkedItem = DossierContents.Descendants("Item").FirstOrDefault(item => (string)item.Attribute("Id") == businessObjectId);
            if (checkedItem == null)
            {
                return;
            }
            var isChecked = (string)checkedItem.Attribute("IsChecked");
            // Any value other than "true" becomes "true".
            checkedItem.SetAttributeValue("IsChecked", isChecked == "true" ? "false" : "true");

            OnCheckedChanged(e);
        }

        private void TreeView_Expanded(object sender, RoutedEventArgs e)
        {
        }
    }
}
