/*
 * Sends the open mail as an invoice mailing: the user picks one of the distribution lists used for
 * invoices, the DistributionService prepares the mailing (SentInvoiceMail) and returns the address
 * the mail must go to; that address becomes the mail's To and the window closes with true, after
 * which the caller sends the mail.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;

namespace BelreLor
{
    public partial class SelectInvoiceWindow : WccWindow
    {
        /// <summary>
        /// Holds only the most recently started worker, either the list load or the send. Starting
        /// a send replaces the reference to the load thread. Closing aborts this thread if it is
        /// still alive.
        /// </summary>
        private Thread workThread;

        public SelectInvoiceWindow(MailItem mailItem)
        {
            InitializeComponent();
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            // The mail whose Subject and HTMLBody OkButton_Click reads, and whose Subject and To
            // it overwrites on success.
            Mailitem = mailItem;
        }

        #region public properties

        public MailItem Mailitem { get; private set; }

        public string MultiAdministration { get; set; }

        public Guid AdministrationIdToFilter { get; set; }

        public string SelectedView { get; set; }

        public string SiteCollectionUrl { get; set; }

        #endregion

        /// <summary>
        /// Administration passed to SentInvoiceMail. It is AdministrationIdToFilter only when
        /// MultiAdministration equals "multiple" in any case, for example "Multiple"; otherwise it
        /// is Guid.Empty. Loading the lists always filters by AdministrationIdToFilter.
        /// </summary>
        private Guid AdministrationId
        {
            get { return MultiAdministration != null && MultiAdministration.ToLower() == "multiple" ? AdministrationIdToFilter : Guid.Empty; }
        }

        private void InitGui()
        {
            Title = Properties.Resources.invoicePF_titlelabel;
            titleLabel.Content = Properties.Resources.invoicePF_titlelabel;
            invoicesLabel.Content = Properties.Resources.invoicePF_invoiceslabel;
            noInvoicesLabel.Content = Properties.Resources.invoicePF_noInvoicesLabel;
            okButton.Content = Properties.Resources.OkButton;
            cancelButton.Content = Properties.Resources.CancelButton;
        }

        private void SelectInvoiceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();

            // Runs on the UI thread after loading. It hides the progress grid, shows the lists,
            // and shows the no-invoices label when the array is empty.
            Action<DistributionList[]> onFinished = lists =>
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                invoicesListBox.ItemsSource = lists;
                noInvoicesLabel.Visibility = lists.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            };

            progressLabel.Content = Properties.Resources.invoicePF_progressLabel;
            loadingGrid.Visibility = Visibility.Visible;
            workThread = new Thread(() =>
            {
                // An abort from the Closing handler reaches this thread as a ThreadAbortException,
                // which is caught without logging or a message.
                try
                {
                    using (var client = new WebClient(SiteCollectionUrl, true))
                    {
                        // Keeps only lists flagged UsedForInvoice, sorted by name. ToArray runs
                        // the query on the worker before the result is handed to the UI thread.
                        var lists = client.DistributionService.GetAllDistributionLists(AdministrationIdToFilter).Where(dl => dl.UsedForInvoice).OrderBy(dl => dl.Name).ToArray();
                        // The array is wrapped in an object[] so it arrives as the one argument of
                        // onFinished.
                        Dispatcher.Invoke(onFinished, new object[] { lists });
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Utils.LogMessage(SiteCollectionUrl, string.Empty, "SelectInvoiceWindow", "LoadInvoices: " + Properties.Resources.invoicePF_LoadError, ex);
                    Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.invoicePF_LoadError, ex);
                }
            });
            workThread.Start();
        }

        private void InvoicesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is enabled only with a list selected, so the cast in OkButton_Click always has an
            // item.
            okButton.IsEnabled = invoicesListBox.SelectedItem != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var invoiceList = (DistributionList)invoicesListBox.SelectedItem;
            // the marker in the subject lets the server update the mailing when the mail arrives
            string subject = Mailitem.Subject + "##" + Guid.NewGuid().ToString();
            string body = Mailitem.HTMLBody;

            // A null or empty address means the server returned nothing to send to. In that case
            // the buttons come back, a message is shown, and the window stays open with the mail
            // unchanged. Otherwise the mail gets the marked subject and the address, and
            // DialogResult true closes the window.
            Action<string> onFinished = address =>
            {
                if (string.IsNullOrEmpty(address))
                {
                    loadingGrid.Visibility = Visibility.Collapsed;
                    okButton.IsEnabled = cancelButton.IsEnabled = true;
                    ExceptionWindow.ShowMessage(Properties.Resources.invoicePF_sentmail_error);
                    return;
                }
                Mailitem.Subject = subject;
                Mailitem.To = address;
                DialogResult = true;
                Close();
            };

            // Both buttons are disabled while sending, so a second mailing cannot be started for
            // the same mail.
            okButton.IsEnabled = cancelButton.IsEnabled = false;
            progressLabel.Content = Properties.Resources.invoicePF_progresslabel_sendingmail;
            loadingGrid.Visibility = Visibility.Visible;
            workThread = new Thread(() =>
            {
                try
                {
                    using (var client = new WebClient(SiteCollectionUrl, true))
                    {
                        var distributionChoices = new DistributionChoices { IsInvoiceDistribution = true, SelectedView = SelectedView };
                        // The final null argument is passed as it stands. The returned address
                        // decides in onFinished whether the window closes.
                        string address = client.DistributionService.SentInvoiceMail(invoiceList.Id, subject, body, AdministrationId, distributionChoices, null);
                        Dispatcher.Invoke(onFinished, address);
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Utils.LogMessage(SiteCollectionUrl, string.Empty, "SelectInvoiceWindow", "SentInvoiceMail: " + Properties.Resources.invoicePF_sentmail_error, ex);
                    Dispatcher.Invoke(GlobalResources.ShowError, loadingGrid, Properties.Resources.invoicePF_sentmail_error, ex);
                    // After a failure both buttons are enabled again, so the user can retry or
                    // cancel.
                    Dispatcher.Invoke(new Action(() => okButton.IsEnabled = cancelButton.IsEnabled = true));
                }
            });
            workThread.Start();
        }

        private void SelectInvoiceWindow_Closing(object sender, CancelEventArgs e)
        {
            // Aborts only a worker that is still running; with no thread or a finished one,
            // closing goes on unchanged.
            if (workThread != null && workThread.IsAlive)
            {
                workThread.Abort();
            }
        }
    }
}
