/*
 * Shows an about dialog with localised labels, a changelog held in the grid's XML data provider,
 * and a way to log out of a portal. When the window loads, InitGui runs. It enables the log-out
 * button only when a credential entry exists for SelectedPortal. It also shows the cached user
 * name for the portal stored under the RecentPortal setting. Logging out removes that credential
 * entry, saves the settings and resets the label and button.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using BelreLor.Properties;

namespace BelreLor
{
    public partial class AboutWindow : WccWindow
    {
        #region private fields

        /// <summary>
        /// Settings helper created in the constructor; it is used for credential lookups and for
        /// saving after a log-out.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;

        #endregion
        
        #region public methods

        public AboutWindow()
        {
            this.manageCommonSettings = new ManageCommonSettings();
            this.InitializeComponent();
        }

        /// <summary>
        /// Changelog in xml present
        /// </summary>
        public string ChangelogXml
        {
            // Returns the provider's whole document as XML text, or null when the grid's
            // DataContext is not an XmlDataProvider.
            get
            {
                XmlDataProvider dataProvider = this.grid.DataContext as XmlDataProvider;
                if (dataProvider != null)
                {
                    return dataProvider.Document.OuterXml;
                }
                else
                {
                    return null;
                }
            }
            // Parses the text into a new XmlDocument and swaps it into the provider so bindings
            // refresh. Malformed XML throws from LoadXml, and the value is dropped when there is
            // no provider.
            set
            {
                XmlDataProvider dataProvider = this.grid.DataContext as XmlDataProvider;
                if (dataProvider != null)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(value);
                    dataProvider.Document = document;
                }
            }
        }

        /// <summary>
        /// The selected portal 
        /// </summary>
        public string SelectedPortal { get; set; }

        #endregion

        #region private methods

        private void InitGui()
        {
            // The culture must be set before any resource string below is read, or the labels come
            // out in the previous culture.
            BelreLor.Properties.Resources.Culture = new System.Globalization.CultureInfo(global::BelreLor.Properties.Settings.Default.UsedCulture);
            this.Title = global::BelreLor.Properties.Resources.AboutWindow_Title;
            this.versionTextBlock.Text = global::BelreLor.Properties.Resources.AboutWindowVersionLabel;
            this.dateTextBlock.Text = global::BelreLor.Properties.Resources.AboutWindowDateLabel;
            this.loggedOnAsTextBlock.Text = global::BelreLor.Properties.Resources.AboutWindow_LoggedOnAs;
            this.logOutButton.Content = global::BelreLor.Properties.Resources.AboutWindow_LogOut;
            this.closeButton.Content = global::BelreLor.Properties.Resources.CloseButton;

            // SelectedPortal must be assigned before the window loads, because this check runs
            // from Window_Loaded.
            if (this.manageCommonSettings.FindCredentialSetting(this.SelectedPortal, true) == null)
            {
                logOutButton.IsEnabled = false;
            }

            ShowCachedUserNameForCurrentPortal();
        }

        private void ShowCachedUserNameForCurrentPortal()
        {
            // The name shown comes from the portal stored under RecentPortal, not from
            // SelectedPortal, so the two can refer to different portals.
            string recentPortal = manageCommonSettings.GetSettingValue("RecentPortal");
            if (!string.IsNullOrEmpty(recentPortal))
            {
                XElement portalElement = manageCommonSettings.FindCredentialSetting(recentPortal, false);
                if (portalElement != null)
                {
                    // The explicit string cast on the attribute yields null when the UserName
                    // attribute is missing, which leaves the text block empty.
                    loggedOnAsValueTextBlock.Text = (string) portalElement.Attribute("UserName");
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove detaches the element from its settings tree, and SaveSettings persists that.
            // When no entry exists, only the label and button are reset.
            XElement storedCredential = manageCommonSettings.FindCredentialSetting(this.SelectedPortal, true);
            if (storedCredential != null)
            {
                storedCredential.Remove();
                manageCommonSettings.SaveSettings();
            }
            loggedOnAsValueTextBlock.Text = "-";
            logOutButton.IsEnabled = false;
        }        

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
        }
    }
}
