/*
 * Lets the user move items of DataSource to a list of selected items and back. The left list
 * shows the items of DataSource that are not selected; items are shown by their Name. Moving
 * items raises SelectedItemsChanged. SelectedItems is an observable list, so a caller that changes
 * it (Clear) sees both lists follow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccCollectionSelector : UserControl
    {
        public delegate void SelectedItemsChangedEventHandler(object sender);

        private IEnumerable dataSource;
        private readonly ObservableCollection<object> availableItems = new ObservableCollection<object>();
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public WccCollectionSelector()
        {
            InitializeComponent();
            availableListBox.ItemsSource = availableItems;
            selectedListBox.ItemsSource = selectedItems;
            selectedItems.CollectionChanged += (sender, e) => ShowAvailableItems();
        }

        public event SelectedItemsChangedEventHandler SelectedItemsChanged;

        /// <summary>
        /// The items to choose from.
        /// </summary>
        public IEnumerable DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                ShowAvailableItems();
            }
        }

        /// <summary>
        /// The chosen items.
        /// </summary>
        public IList<object> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set
            {
                List<object> items = value != null ? value.ToList() : new List<object>();
                selectedItems.Clear();
                items.ForEach(selectedItems.Add);
            }
        }

        public string SelectedItemsLabelText
        {
            get
            {
                return selectedItemsTextBlock.Text;
            }
            set
            {
                selectedItemsTextBlock.Text = value;
            }
        }

        private void ShowAvailableItems()
        {
            availableItems.Clear();
            if (dataSource != null)
            {
                foreach (object item in dataSource)
                {
                    if (!selectedItems.Contains(item))
                    {
                        availableItems.Add(item);
                    }
                }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            List<object> items = availableListBox.SelectedItems.Cast<object>().ToList();
            items.ForEach(selectedItems.Add);
            OnSelectedItemsChanged(items.Count);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            List<object> items = selectedListBox.SelectedItems.Cast<object>().ToList();
            items.ForEach(item => selectedItems.Remove(item));
            OnSelectedItemsChanged(items.Count);
        }

        private void OnSelectedItemsChanged(int movedItems)
        {
            if (movedItems > 0 && SelectedItemsChanged != null)
            {
                SelectedItemsChanged(this);
            }
        }
    }
}
