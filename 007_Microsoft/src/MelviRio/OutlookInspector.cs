/*
 * Holds the state of one Outlook inspector while a distribution is composed: the selected mail or
 * appointment items, the chosen view, fields, selection, distribution lists and channel, plus send
 * and save options. MailItem and AppointmentItem are single-item views over the selection lists.
 * ProcessMail uses MailFromExport to spot mails whose subject reads "portal;guid", then resolves
 * and caches the site collection URL on the add-in. It then asks the distribution service for the
 * message and copies its sender, subject and HTML body into the mail, or opens the address window
 * when there is none. Reset clears the selection state through InitializeProperties and empties
 * the recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;

using DistributionServiceWS = Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;

using BelreLor;

using Welrero.CommunicationCentre.WebClients;

namespace MelviRio
{
    public partial class OutlookInspector
    {
        #region Private fields

        /// <summary>
        /// Backing field for IsMailFromExport.
        /// </summary>
        private bool _isMailFromExport;
        
        #endregion

        #region Public properties

        public Guid Id { get; private set; }

        public Outlook.Inspector Inspector { get; private set; }
        /// <summary>
        /// The getter yields an item only when exactly one mail is selected, so with two selected
        /// it returns null. A non-null set replaces the list with a new one-item list, while a null
        /// set empties the existing list in place, which any other holder of that list will also
        /// see.
        /// </summary>
        public Outlook.MailItem MailItem
        {
            get 
            {
                Outlook.MailItem item = null;
                if (SelectedMailItems != null && SelectedMailItems.Count == 1)
                {
                    item = SelectedMailItems.First();
                }
                return item; 
            }
            set 
            { 
                if (value != null)
                {
                    SelectedMailItems = new List<Outlook.MailItem>();
                    SelectedMailItems.Add(value);
                }
                else
                {
                    if (SelectedMailItems != null)
                    {
                        SelectedMailItems.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as MailItem, applied to SelectedAppointmentItems.
        /// </summary>
        public Outlook.AppointmentItem AppointmentItem
        {
            get
            {
                Outlook.AppointmentItem item = null;
                if (SelectedAppointmentItems != null && SelectedAppointmentItems.Count == 1)
                {
                    item = SelectedAppointmentItems.First();
                }
                return item;
            }
            set
            {
                if (value != null)
                {
                    SelectedAppointmentItems = new List<Outlook.AppointmentItem>();
                    SelectedAppointmentItems.Add(value);
                }
                else
                {
                    if (SelectedAppointmentItems != null)
                    {
                        SelectedAppointmentItems.Clear();
                    }
                }
            }
        }

        public List<Outlook.AppointmentItem> SelectedAppointmentItems { get; set; }

        public List<Outlook.MailItem> SelectedMailItems { get; set; }

        // check if the current mail item has received directly or by mail export from the crm
        public bool IsMailFromExport
        {
            get { return _isMailFromExport; }
            set { _isMailFromExport = value; }
        }

        public bool IsServerDistribution { get; set; }

        public bool DenyDuplicateMemberMailing { get; set; }

        public string SelectedView { get; set; }
        public string SelectedWccField { get; set; }
        public bool AddFieldToSubject { get; set; }
        
        public Guid SelectedSelectionId { get; set; }
        public string SelectedSelectionName { get; set; }
        
        public List<DistributionServiceWS.DistributionList> SelectedDistributionLists { get; set; }
        public List<string> SelectedDistributionListsNames { get; set; }
        
        public Dictionary<string, object> SelectedChannel { get; set; }

        public List<string> WccFields { get; set; }

        public bool SelectedViewHasCharacteristics { get; set; }

        public DateTime? DateForFilteringPeriodCharacteristics { get; set; }

        public string FileName { get; set; }

        public List<DossierDetail> SaveDestinations { get; set; }

        public bool RegisterDistribution { get; set; }
        public bool NavigateToDossier { get; set; }
        public bool NavigateToProperties { get; set; }
        public bool SendMail { get; set; }
        public Guid UniqueMailItemId { get; set; }
        public bool MailAllMembersWithNoMailingAddress { get; set; }
        public bool OverruleBlockMailing {get; set;}

        public event EventHandler Close;

        #endregion

        #region Private methods

        /// <summary>
        /// When SendMail is true the instance is left undisposed.
        /// </summary>
        private void OutlookInspectorWindow_Close()
        {
            if (!SendMail)
            {
                Dispose();
            }
        }

        // Don't move this method to another class, we're counting on dependencies that will be hard to manage. Better make extra communication from the this class to the other.
        public static bool ProcessMail(Outlook.MailItem mailItem)
        {
            string sourcePortal = string.Empty;
            // The result is true whenever the subject parsed to a non-empty GUID, even if the URL
            // lookup or the service call below failed. Callers learn only that the mail came from
            // an export.
            var criteriaTemplateId = MailFromExport(mailItem, out sourcePortal);

            if (!criteriaTemplateId.Equals(Guid.Empty))
            {
                string siteCollectionUrl = string.Empty;
                bool siteCollectionUrlIsUnknown = false;
                try
                {
                    siteCollectionUrl = BelreLor.Utils.DetermineSiteCollectionUrl(sourcePortal, out siteCollectionUrlIsUnknown, null);
                    // The settings writes sit between LoadSettingsInThread set to false and set
                    // back to true. Keep new settings inside that bracket.
                    if (!siteCollectionUrlIsUnknown)
                    {
                        // cache the siteCollectionurl, at next accesses you don't need to call the ws every time to determine the same value
                        Globals.ThisAddIn.LoadSettingsInThread = false;
                        Globals.ThisAddIn.SiteCollectionUrl = siteCollectionUrl;
                        Globals.ThisAddIn.SelectedPortal = siteCollectionUrl;
                        Globals.ThisAddIn.SelectedAdministrationName = string.Empty;
                        Globals.ThisAddIn.LoadSettingsInThread = true;
                    }
                }
                catch(Exception ex)
                {
                    // do not cache this value, to allow access for the next mails
                    siteCollectionUrl = string.Empty;

                    // After a failure the URL stays empty and is not cached. Processing still goes
                    // on to the WebClient call below with that empty URL.
                    ShowExceptionWindow(string.Format(MelviRio.Properties.Resources.UnableToDetermineSiteCollectionUrl, sourcePortal, ex.Message), ex);
                }

                try
                {
                    // The client is disposed when the using block ends, even if GetMessage throws.
                    using (WebClient client = new WebClient(siteCollectionUrl, true))
                    {
                        var message = client.DistributionService.GetMessage(criteriaTemplateId);
                        if (message != null)
                        {
                            if (!string.IsNullOrEmpty(message.SenderEmailAddress)) // when there's no sender email address, use the default From address of the mail item
                                mailItem.SentOnBehalfOfName = message.SenderEmailAddress;
                            
                            // This overwrites the "portal;guid" subject, so calling MailFromExport
                            // again on the same item no longer matches it unless the new subject
                            // happens to fit that pattern.
                            mailItem.Subject = message.Subject;

                            mailItem.HTMLBody = message.Body;
                        }
                        else
                        {
                            // With no stored message, the address window gets the template id and
                            // the resolved URL.
                            ShowAddAdressesWindow(mailItem, criteriaTemplateId, siteCollectionUrl);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowExceptionWindow(ex.Message, ex);
                }
            }

            return criteriaTemplateId != Guid.Empty;
        }

        /// <summary>
        /// Returns Guid.Empty and an empty portal for a null item or an empty subject. Otherwise
        /// the subject is split on ';' into exactly two parts.
        /// </summary>
        public static Guid MailFromExport(Outlook.MailItem item, out string sourcePortal)
        {
            Guid criteriaTemplateId = Guid.Empty;
            sourcePortal = string.Empty;

            if (item != null)
            {
                if (!string.IsNullOrEmpty(item.Subject))
                {
                    string[] splitted = item.Subject.Split(';');
                    // A subject with three parts, such as "a;b;c", yields Guid.Empty and leaves
                    // sourcePortal empty.
                    if (splitted.Length == 2)
                    {
                        //Subject consists of sourcePortalName + ';' + criteriaTemplateName
                        sourcePortal = splitted[0];
                        // With "Sales;3f2504e0-4f89-11d3-9a0c-0305e82c3301", sourcePortal becomes
                        // "Sales" and the second part is parsed as the template id.
                        var criteriaTemplateName = splitted[1];

                        try
                        {
                            // A second part that is not a GUID throws here and is swallowed. The
                            // id stays Guid.Empty, but sourcePortal keeps the first part.
                            criteriaTemplateId = new Guid(criteriaTemplateName);
                        }
                        catch
                        {
                            
                        }
                    }
                }
            }

            return criteriaTemplateId;
        }

        #endregion

        #region Public methods

        public void Reset()
        {
            // The selected items are not touched, so recipients are cleared only when exactly one
            // mail is selected. With several mails, none of them are changed.
            InitializeProperties();
            if (MailItem != null)
            {
                MailItem.To = string.Empty;
                MailItem.BCC = string.Empty;
                MailItem.CC = string.Empty;
            }
        }

        /// <summary>
        /// Only the selection-related values are reset. FileName, SaveDestinations, the send and
        /// navigation flags, UniqueMailItemId and the mailing overrides keep their current values.
        /// </summary>
        private void InitializeProperties()
        {
            IsServerDistribution = false;
            AddFieldToSubject = false;
            SelectedView = string.Empty;
            SelectedWccField = string.Empty;
            WccFields = new List<string>();
            SelectedDistributionLists = new List<DistributionServiceWS.DistributionList>();
            SelectedDistributionListsNames = new List<string>();
            if (SelectedDistributionLists != null)
            {
                SelectedDistributionLists.Clear();
            }
            // A null channel means none has been chosen yet, so readers of SelectedChannel must
            // handle null.
            SelectedChannel = null;
            SelectedSelectionId = Guid.Empty;
            SelectedSelectionName = string.Empty;
        }

        #endregion
    }
}
