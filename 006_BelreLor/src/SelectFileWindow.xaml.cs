/*
 * Lets the user choose a file path, either from a Windows Forms open-file dialog or through the
 * text box that holds it. Captions are filled from localized resources when the window loads. OK
 * reports success to the caller through the WPF dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using BelreLor.Properties;

namespace BelreLor {
    /// <summary>
    /// Interaction logic for SelectFileWindow.xaml
    /// </summary>
    public partial class SelectFileWindow : WccWindow {

        public SelectFileWindow() {
            InitializeComponent();
        }

        #region EventHandlers

        private void SearchButton_Click(Object sender, RoutedEventArgs e) {
            var openDialog = new OpenFileDialog();
            openDialog.Filter = Properties.Resources.SelectFileWindow_FileFilter;
            // FilterIndex is one-based, so the seventh description/pattern pair in the resource
            // filter string is preselected.
            openDialog.FilterIndex = 7;
            // On cancel the earlier path stays, but the OK state below is still recomputed.
            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                FilePath = openDialog.FileName;
            }
            EnableOkButton();
        }

        private void OkButton_Click(Object sender, RoutedEventArgs e) {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void SelectFileWindow_Loaded(Object sender, RoutedEventArgs e) {
            InitGUI();
        }

        #endregion

        #region PUBLIC

        /// <summary>
        /// No separate field: the text box itself stores the path.
        /// </summary>
        public String FilePath {
            get { return fileNameTextBox.Text; }
            set { fileNameTextBox.Text = value; }
        }

        #endregion

        #region Private

        private void EnableOkButton() {
            okButton.IsEnabled = !String.IsNullOrEmpty(FilePath);
        }

        private void InitGUI() {
            headerLabel.Content = Properties.Resources.SelectFileWindow_headerLabel;
            descriptionTextBlock.Text = Properties.Resources.SelectFileWindow_descriptionTextBlock;
            searchButton.Content = Properties.Resources.SelectFileWindow_searchButton;
            cancelButton.Content = Properties.Resources.CancelButton;
            okButton.Content = Properties.Resources.OkButton;
        }

        #endregion
    }
}
