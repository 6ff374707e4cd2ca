/*
 * Fills the To, CC or BCC field of an Outlook mail item with the e-mail addresses of one
 * distribution list, fetched from the portal's distribution service. The constructor stores the
 * mail item, list id and portal URL, then builds a three-entry destination combo box. On load, if
 * settings forbid changing the destination, the configured default is applied at once. Otherwise
 * the user picks a destination and presses OK. The fetch and the assignment run on a worker thread
 * behind a loading overlay. The window closes when the work ends, showing an error dialog first on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients;
using BelreLor.Properties;

namespace BelreLor
{
    public partial class AddAdressesWindow : WccWindow
    {
        #region InstanceFields

        Microsoft.Office.Interop.Outlook.MailItem _mailitem;

        #endregion

        #region Private fields

        private string siteCollectionUrl = string.Empty;
        /// <summary>
        /// Id of the list whose addresses are fetched. Guid.Empty makes the lookup return an empty
        /// string without calling the service.
        /// </summary>
        private Guid distributionListId = Guid.Empty;

        #endregion

        #region constructor
        public AddAdressesWindow(Microsoft.Office.Interop.Outlook.MailItem item, Guid listId, string portalUrl)
        {
            this.InitializeComponent();
            // The culture is set before InitGui reads the localised captions and combo box texts.
            global::BelreLor.Properties.Resources.Culture = new System.Globalization.CultureInfo(global::BelreLor.Properties.Settings.Default.UsedCulture);
            this.Mailitem = item;
            this.distributionListId = listId;
            // These public properties are only filled here, with the single list and the e-mail
            // channel name; the window's own lookup uses distributionListId.
            this.DistributionListIds = new List<Guid>();
            this.DistributionListIds.Add(this.distributionListId);
            this.SelectedChannel = new Dictionary<string,object>();
            this.SelectedChannel.Add("Name", StaticResources.EmailCommunicationChannelName);
            this.siteCollectionUrl = portalUrl;

            this.InitGui();
        }
        #endregion

        #region public properties

        public Microsoft.Office.Interop.Outlook.MailItem Mailitem
        {
            get
            {
                return this._mailitem;
            }

            set
            {
                this._mailitem = value;
            }
        }

        private string DistributionServiceUrl
        {
            get
            {
                return this.siteCollectionUrl + Welrero.CommunicationCentre.StaticResources.IntegrationUrl + "/DistributionService.svc";
            }
        }

        public List<Guid> DistributionListIds { get; set; }

        public Dictionary<string, object> SelectedChannel { get; set; }

        #endregion

        #region private methods        
        /// <summary>
        /// destination must be one of the lowercase tags "to", "cc" or "bcc". Any other non-empty
        /// value still fetches the addresses but sets no recipient field. Null or empty returns
        /// before the overlay is shown.
        /// </summary>
        void AddEmailAdressesToMailitem(string destination)
        {
            Action onFinished = new Action
            (() =>
                {
                    this.loadingGrid.Visibility = Visibility.Hidden;
                    this.Close();
                });
            Action<String, Exception> onError = new Action<String, Exception>
            ((String message, Exception exception) =>
                {
                    this.loadingGrid.Visibility = Visibility.Hidden;
                    this.ShowException(message, exception);
                    this.Close();
                });

            if (string.IsNullOrEmpty(destination))
            {
                return;
            }

            this.loadingGrid.Visibility = Visibility.Visible;

            // The service call runs off the UI thread, and every UI change goes back through
            // Dispatcher.Invoke with the two callbacks defined above.
            Thread _thread = new Thread
            (
                delegate()
                {
                    try
                    {
                        string setValue = this.GetEmailAdressesFromGuid(this.distributionListId);

                        switch (destination)
                        {
                            case "to":
                                this.Mailitem.To = setValue;
                                break;
                            case "cc":
                                this.Mailitem.CC = setValue;
                                break;
                            case "bcc":
                                this.Mailitem.BCC = setValue;
                                break;
                        }

                        this.Mailitem.Subject = "";
                    }
                    catch (Exception ex)
                    {

                        // On failure the error dialog is shown on the UI thread and the window is
                        // closed. Execution then continues to the finished callback below.
                        this.Dispatcher.Invoke
                        (
                            System.Windows.Threading.DispatcherPriority.Normal,
                            onError,
                            global::BelreLor.Properties.Resources.AddAdressesWindow_loadError,
                            ex
                        );
                    }
                    // Runs after both success and failure, hiding the overlay and closing the
                    // window.
                    this.Dispatcher.Invoke
                    (
                        System.Windows.Threading.DispatcherPriority.Normal,
                        onFinished
                    );
                }
            );

            _thread.Start();
        }

        /// <summary>
        /// Opens a web client for the portal and asks the distribution service for the list's
        /// addresses as one string. A service error is shown in a dialog on the UI thread and the
        /// empty string is returned, so the caller writes that empty value into the chosen field.
        /// </summary>
        string GetEmailAdressesFromGuid(Guid listId)
        {
            string setValue = "";
            if (!listId.Equals(Guid.Empty))
            {
                try
                {
                    using (Welrero.CommunicationCentre.WebClients.WebClient client = new Welrero.CommunicationCentre.WebClients.WebClient(this.siteCollectionUrl, true))
                    {
                        setValue = client.DistributionService.GetEmailAddressesFromDistributionlist(listId, false);
                    }
                }
                catch (Exception ex)
                {
                    // Invoke blocks this worker until the modal error dialog is dismissed.
                    this.Dispatcher.Invoke(new Action(() => this.ShowException(ex.Message, ex)));
                }
            }
            return setValue;
        }
        #region GUI

        private void InitGui()
        {
            this.titleLabel.Content = global::BelreLor.Properties.Resources.AddAdressesWindow_titleLabel;
            this.mailDestinationLabel.Content = global::BelreLor.Properties.Resources.AddAdressesWindow_mailDestinationLabel;
            this.okButton.Content = global::BelreLor.Properties.Resources.DLWindow_okButton;
            this.cancelButton.Content = global::BelreLor.Properties.Resources.CancelButton;

            // Each item's Tag holds the lowercase key that AddEmailAdressesToMailitem switches on;
            // the displayed text is localised.
            ComboBoxItem cBoxItem1 = new ComboBoxItem();
            cBoxItem1.Content = global::BelreLor.Properties.Resources.DLWindow_To;
            cBoxItem1.Tag = "to";
            this.mailDestinationComboBox.Items.Add(cBoxItem1);

            ComboBoxItem cBoxItem2 = new ComboBoxItem();
            cBoxItem2.Content = global::BelreLor.Properties.Resources.DLWindow_CC;
            cBoxItem2.Tag = "cc";
            this.mailDestinationComboBox.Items.Add(cBoxItem2);

            ComboBoxItem cBoxItem3 = new ComboBoxItem();
            cBoxItem3.Content = global::BelreLor.Properties.Resources.DLWindow_BCC;
            cBoxItem3.Tag = "bcc";
            this.mailDestinationComboBox.Items.Add(cBoxItem3);
            
            // The default destination setting is lowered to match those tags. The combo box is
            // disabled when the setting forbids a change.
            this.mailDestinationComboBox.SelectedValue = BelreLor.Properties.Settings.Default.DistributionListToMailItem_DefaultDestination.ToLower();
            this.mailDestinationComboBox.IsEnabled = BelreLor.Properties.Settings.Default.DistributionListToMailItem_DestinationCanBeChanged;
            this.okButton.IsEnabled = true;
        }
        #endregion

        #region exception handling
        /// <summary>
        /// Modal, so the calling code waits until the user dismisses the error.
        /// </summary>
        private void ShowException(string message, Exception exception)
        {
            ExceptionWindow exceptionWindow = new ExceptionWindow(message, exception);
            exceptionWindow.ShowDialog();
        }
        #endregion

        #endregion

        #region eventhandlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With a fixed destination the field is filled straight away without waiting for OK.
            // Otherwise the overlay is hidden so the user can choose.
            if (!BelreLor.Properties.Settings.Default.DistributionListToMailItem_DestinationCanBeChanged)
            {
                this.AddEmailAdressesToMailitem(BelreLor.Properties.Settings.Default.DistributionListToMailItem_DefaultDestination.ToLower());
            }
            else
            {
                this.loadingGrid.Visibility = Visibility.Hidden;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is read with as string. Any non-string value becomes null, and the
            // method then returns without doing anything.
            AddEmailAdressesToMailitem(this.mailDestinationComboBox.SelectedValue as string);
            return;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        #endregion
    }
}
