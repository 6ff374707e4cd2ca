using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

using BelreLor;

namespace MelviRio
{
    /// <summary>
    /// The add-in's state of one Outlook window (inspector) showing a mail or an appointment.
    /// </summary>
    public partial class OutlookInspector
    {
        public OutlookInspector(Outlook.Inspector inspector)
        {
            Id = Guid.NewGuid();
            Inspector = inspector;

            SelectedMailItems = new List<Outlook.MailItem>();
            SelectedAppointmentItems = new List<Outlook.AppointmentItem>();
            MailItem = inspector.CurrentItem as Outlook.MailItem;
            AppointmentItem = inspector.CurrentItem as Outlook.AppointmentItem;

            InitializeProperties();

            // a mail created by an export of the crm is filled from the distribution service
            IsMailFromExport = ProcessMail(MailItem);

            Inspector.Close += new Outlook.InspectorEvents_CloseEventHandler(OutlookInspectorWindow_Close);
        }

        public void Dispose()
        {
            Inspector.Close -= new Outlook.InspectorEvents_CloseEventHandler(OutlookInspectorWindow_Close);

            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        // The dialogs of ProcessMail, in methods of their own: ProcessMail itself then also runs
        // where no WPF is loaded, as long as it opens no dialog.
        private static void ShowExceptionWindow(string message, Exception ex)
        {
            ExceptionWindow window = new ExceptionWindow(message, ex);
            window.ShowDialog();
        }

        private static void ShowAddAdressesWindow(Outlook.MailItem mailItem, Guid criteriaTemplateId, string siteCollectionUrl)
        {
            AddAdressesWindow addAdressesWindow = new AddAdressesWindow(mailItem, criteriaTemplateId, siteCollectionUrl);
            addAdressesWindow.ShowDialog();
        }
    }
}
