/*
 * Hosts the add-ins' save and helpdesk flows. The constructor stores the Outlook mail item, mail
 * item array, Word document or Excel workbook it receives, and on Loaded the
 * WindowNavigationAction picks the first page and hands it the window's settings. On closing, the
 * handler either stops background threads of the page currently shown or, for SendAndSaveMailItem,
 * copies the choices made on the dossier page back into the window's properties for the caller to
 * read. The properties must be set after construction and before the window loads, because Loaded
 * reads them. Resizes keep the window centred.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Office.Interop.Outlook;
using Welrero.CommunicationCentre.WebClients;
using DocX = Microsoft.Office.Interop.Word;
using ExcelX = Microsoft.Office.Interop.Excel;
using Welrero.CommunicationCentre.Foundation.Presentation.WpfControls;
using System.Net;
using System.Collections.Generic;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for SaveWindow.xaml
    /// </summary>
    public partial class SaveWindow : NavigationWindow
    {
        /// <summary>
        /// Values are fixed at 0 to 9. An unset WindowNavigationAction is Loadhelpdesk (0), which,
        /// like PerformWordDistribution and PerformMeetingDistribution, has no case in
        /// NavigationWindow_Loaded and ends in the option error dialog.
        /// </summary>
        public enum NavigationAction
        {
            Loadhelpdesk            = 0,
            SaveMailItem            = 1,
            SendAndSaveMailItem     = 2,
            SendAndSaveMailItemSave = 3,
            SaveWordDocument        = 4,
            SaveExcelWorkSheet      = 5,
            CreateContact           = 6,
            CreateContactAndSend    = 7,
            PerformWordDistribution = 8,
            PerformMeetingDistribution = 9
        } ;

        private MailItem _mailitem;
        private DocX.Document _activeDocument;
        private ExcelX.Workbook _workbook;

        /// <summary>
        /// Passed to the page functions for SaveMailItem and SendAndSaveMailItemSave, and filled
        /// back from the dossier page when a SendAndSaveMailItem window closes.
        /// </summary>
        private ICredentials _credentials;
        /// <summary>
        /// Filled from the dossier page when a SendAndSaveMailItem window closes and passed on to
        /// SaveMail in SendAndSaveMailItemSave.
        /// </summary>
        private string _fileName;

        private string _selectedPortal;

        /// <summary>
        /// Read only when Mailitem is null, for saving several mail items in the SaveMailItem case.
        /// </summary>
        public MailItem[] MailItems { get; set; }

        public MailItem Mailitem
        {
            get { return _mailitem; }
            set { _mailitem = value; }
        }
        
        public DocX.Document ActiveDocument
        {
            get { return _activeDocument; }
            set { _activeDocument = value; }
        }

        public ExcelX.Workbook Workbook
        {
            get { return _workbook; }
            set { _workbook = value; }
        }

        /// <summary>
        /// Selects which page Loaded navigates to and which clean-up or copy-back Closing performs.
        /// </summary>
        public NavigationAction WindowNavigationAction{ get; set;}
        public string SelectedView { get; set; }
        public Guid AdministrationIdToFilter { get; set; }
        public string AdministrationSubjectDossierUri { get; set; }
        public string AdministrationNameToFilter { get; set; }
        public bool MailFromExport { get; set; }
        public string MultiAdministration { get; set; }

        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// Passed to the single-item dossier page and to SaveMail; the multi-item dossier page does
        /// not receive it.
        /// </summary>
        public List<Guid> DistributionListIds { get; set; }
        public Guid SelectedSelectionId { get; set; }
        public bool IsExplicitCommunicationChannel { get; set; }
        public bool OverruleFilterDenyDuplicateMemberMailing { get; set; }

        public string DataSourceLocation { get; set; }
        public System.Collections.Generic.Dictionary<string, object> SelectedChannel { get; set; }
        public Guid UniqueMailItemId { get; set; }
        public string SubjectDossierPath { get; set; }
        
        public ICredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie AuthCookie { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string SelectedPortal
        {
            get { return _selectedPortal; }
            set { _selectedPortal = value; }
        }

        
        /// <summary>
        /// RegisterDistribution, the two navigate flags and SaveDestinations are filled on closing
        /// in SendAndSaveMailItem and passed to SaveMail in SendAndSaveMailItemSave.
        /// </summary>
        public bool RegisterDistribution{ get; set;}
        public bool NavigateToDossier { get; set; }
        public bool NavigateToProperties { get; set; }
        public List<DossierDetail> SaveDestinations { get; set; }

        /// <summary>
        /// Together with AttachtmentsOnly, filled from the dossier page on closing in
        /// SendAndSaveMailItem; no page built in this class reads either value.
        /// </summary>
        public bool SkipAttachtments { get; set; }

        public bool AttachtmentsOnly { get; set; }

        /// <summary>
        /// The item is matched in the order MailItem, MailItem array, Word document, Excel
        /// workbook, and any other object sets nothing. The later Loaded cases then find a null
        /// item and do not navigate, except the contact cases, which pass Mailitem as it is. The
        /// culture is set on the shared Resources class from settings, so it applies to every later
        /// resource lookup.
        /// </summary>
        public SaveWindow(Object item)
        {
            InitializeComponent();
            BelreLor.Properties.Resources.Culture = new System.Globalization.CultureInfo(BelreLor.Properties.Settings.Default.UsedCulture);

            if (item is MailItem) { Mailitem = item as MailItem; }
            else if (item is MailItem[]) { MailItems = item as MailItem[]; }
            else if (item is DocX.Document) { ActiveDocument = item as DocX.Document; }
            else if (item is ExcelX.Workbook) { Workbook = item as ExcelX.Workbook; }
        }

        /// <summary>
        /// Moves the window by half the size change so its centre stays in place; a height change
        /// from 400 to 500 gives Top += -50, so the window grows 50 upward and 50 downward.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            /* Center window */
            if (sizeInfo.HeightChanged)
                this.Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged)
                this.Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }

        private void NavigationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            switch (WindowNavigationAction)
            { 
                // A single item takes priority; the array is used only when Mailitem is null and
                // the array is non-empty. The last constructor argument is false here and true in
                // SendAndSaveMailItem.
                case NavigationAction.SaveMailItem:
                    DossierSelectionFunction dossierSelectrionFuctionMailItemSave = null;

                    if (Mailitem != null)
                    {
                        dossierSelectrionFuctionMailItemSave = new DossierSelectionFunction(Mailitem, AdministrationIdToFilter, AdministrationNameToFilter, AdministrationSubjectDossierUri,
                                                                                            SiteCollectionUrl, MailFromExport, SelectedChannel, DistributionListIds, false);
                    }
                    else if (MailItems != null && MailItems.Length != 0)
                    { 
                        dossierSelectrionFuctionMailItemSave = new DossierSelectionFunction(MailItems, AdministrationIdToFilter, AdministrationNameToFilter,
                                                                                            AdministrationSubjectDossierUri, SiteCollectionUrl, SelectedChannel);
                    }
                    
                    // Portal, credentials and cookie are set on whichever dossier page was built;
                    // if neither item was present, the window shows no page.
                    if (dossierSelectrionFuctionMailItemSave != null) {
                        dossierSelectrionFuctionMailItemSave.SelectedPortal = SelectedPortal;
                        dossierSelectrionFuctionMailItemSave.Credentials = Credentials;
                        dossierSelectrionFuctionMailItemSave.AuthCookie = AuthCookie;
                        NavigationService.Navigate(dossierSelectrionFuctionMailItemSave);
                    }
                    break;

                // Only SelectedPortal is set on this page; credentials and cookie are not passed,
                // and the closing handler later reads them back from the page.
                case NavigationAction.SendAndSaveMailItem:
                    DossierSelectionFunction dossierSelectrionFuctionMailItem = null;

                    if (Mailitem != null){
                        dossierSelectrionFuctionMailItem = new DossierSelectionFunction(Mailitem, AdministrationIdToFilter, AdministrationNameToFilter, AdministrationSubjectDossierUri, SiteCollectionUrl, MailFromExport, SelectedChannel, DistributionListIds, true);
                        dossierSelectrionFuctionMailItem.SelectedPortal = SelectedPortal;
                    }
                    
                    if (dossierSelectrionFuctionMailItem != null)
                        NavigationService.Navigate(dossierSelectrionFuctionMailItem);

                    break;
                // Builds SaveMail directly, without a dossier page and with SendMail false, from
                // the same values the closing handler fills in the SendAndSaveMailItem case.
                case NavigationAction.SendAndSaveMailItemSave:
                    SaveMail saveMailPageFunction = null;
                    if (Mailitem != null)
                    {
                        saveMailPageFunction = new SaveMail();
                        saveMailPageFunction.Mailitem = Mailitem;
                        saveMailPageFunction.SiteCollectionUrl = SiteCollectionUrl;
                        saveMailPageFunction.SendMail = false;
                        saveMailPageFunction.FileName = FileName;
                        
                        //Needed for saving dossier content.
                        saveMailPageFunction.Credentials = Credentials;
                        saveMailPageFunction.AuthCookie = AuthCookie;

                        saveMailPageFunction.SelectedPortal = SelectedPortal;
                        saveMailPageFunction.RegisterDistribution = RegisterDistribution;

                        saveMailPageFunction.NavigateToDossier = NavigateToDossier;
                        saveMailPageFunction.NavigateToProperties = NavigateToProperties;
                        saveMailPageFunction.SaveDestinations = SaveDestinations;
                        saveMailPageFunction.DistributionListIds = DistributionListIds;
                        saveMailPageFunction.MailFromExport = MailFromExport;
                    }

                    if (saveMailPageFunction != null)
                    {
                        NavigationService.Navigate(saveMailPageFunction);
                    }
                    break;
                
                // The title is set even when no document was given; the Word page is built with
                // false and null for its last two arguments.
                case NavigationAction.SaveWordDocument:
                    Title = "TalvoLix Word Addin";
                    DossierSelectionFunction dossierSelectrionFuctionWordDocument = null;
                    
                    if (ActiveDocument != null){
                        dossierSelectrionFuctionWordDocument = new DossierSelectionFunction(ActiveDocument, AdministrationIdToFilter, AdministrationNameToFilter, AdministrationSubjectDossierUri, SiteCollectionUrl, false, null);
                        dossierSelectrionFuctionWordDocument.SelectedPortal = SelectedPortal;
                    }

                    if (dossierSelectrionFuctionWordDocument != null)
                        NavigationService.Navigate(dossierSelectrionFuctionWordDocument);
                    break;

                case NavigationAction.SaveExcelWorkSheet:
                    Title = "TalvoLix Excel Addin";
                    DossierSelectionFunction dossierSelectrionFuctionExcelWorkbook = null;
                    
                    if (Workbook != null){
                        dossierSelectrionFuctionExcelWorkbook = new DossierSelectionFunction(Workbook, AdministrationIdToFilter, AdministrationNameToFilter, AdministrationSubjectDossierUri, SiteCollectionUrl);
                        dossierSelectrionFuctionExcelWorkbook.SelectedPortal = SelectedPortal;
                    }

                    if (dossierSelectrionFuctionExcelWorkbook != null)
                        NavigationService.Navigate(dossierSelectrionFuctionExcelWorkbook);
                    break;

                // Mailitem is passed without a null check, and the window is widened to 625 before
                // navigating; OutgoingMail is false here and true in the next case.
                case NavigationAction.CreateContact:

                    CreateHelpdeskMesssage createHelpDeskMessagePageFunction = new CreateHelpdeskMesssage(Mailitem, AdministrationIdToFilter, SiteCollectionUrl);
                    createHelpDeskMessagePageFunction.OutgoingMail = false;
                    Width = 625;
                    NavigationService.Navigate(createHelpDeskMessagePageFunction);
                    break;
                case NavigationAction.CreateContactAndSend:
                    CreateHelpdeskMesssage createHelpDeskMessagePageFunctionSend = new CreateHelpdeskMesssage(Mailitem, AdministrationIdToFilter, SiteCollectionUrl);
                    createHelpDeskMessagePageFunctionSend.OutgoingMail = true;
                    Width = 625;
                    NavigationService.Navigate(createHelpDeskMessagePageFunctionSend);
                    break;
                // Reached by enum values without a case, namely Loadhelpdesk,
                // PerformWordDistribution and PerformMeetingDistribution, and by any undefined
                // value cast to the enum.
                default:
                    ExceptionWindow ex = new ExceptionWindow(Properties.Resources.SaveWindow_OptionError);
                    ex.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// The sender is this window, and its current page is tested against the page types the
        /// action can show. The event is never cancelled here, so closing always goes ahead.
        /// </summary>
        private void NavigationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            switch (WindowNavigationAction){ 
                // Tests the page as DossierSelectionFunction, then SaveMailAttachments, then
                // SaveMail, and stops the threads of the first match only.
                case NavigationAction.SaveMailItem:
                    DossierSelectionFunction dossierSelectionFunctionClosing = (sender as SaveWindow).NavigationService.Content as DossierSelectionFunction;
                    
                    if (dossierSelectionFunctionClosing != null)
                        dossierSelectionFunctionClosing.AbortThreads();
                    else {
                        SaveMailAttachments saveMailAttachmentsFunctionClosing = (sender as SaveWindow).NavigationService.Content as SaveMailAttachments;

                        if (saveMailAttachmentsFunctionClosing != null)
                            saveMailAttachmentsFunctionClosing.AbortThreads();
                        else {
                            SaveMail saveMailFunctionClosing = (sender as SaveWindow).NavigationService.Content as SaveMail;

                            if (saveMailFunctionClosing != null)
                                saveMailFunctionClosing.AbortThreads();
                        }
                    }
                    break;

                // Copies the choices only if the dossier page is still shown at close time; if
                // another page is shown, the properties keep their earlier values.
                case NavigationAction.SendAndSaveMailItem:
                    DossierSelectionFunction dossierSelectionFunctionSaving = (sender as SaveWindow).NavigationService.Content as DossierSelectionFunction;

                    if (dossierSelectionFunctionSaving != null)
                    {
                        FileName = dossierSelectionFunctionSaving.FileName;

                        //needed for saving contents.
                        Credentials = dossierSelectionFunctionSaving.Credentials;
                        AuthCookie = dossierSelectionFunctionSaving.AuthCookie;

                        RegisterDistribution = dossierSelectionFunctionSaving.RegisterDistribution;
                        NavigateToDossier = dossierSelectionFunctionSaving.NavigateToDossier;
                        NavigateToProperties = dossierSelectionFunctionSaving.NavigateToProperties;

                        SaveDestinations = dossierSelectionFunctionSaving.SaveDestinations;
                        SkipAttachtments = dossierSelectionFunctionSaving.SkipAttachtments;
                        AttachtmentsOnly = dossierSelectionFunctionSaving.AttachtmentsOnly;
                    }
                    break;
                // Both contact actions share this branch and stop the helpdesk page's threads if
                // that page is shown.
                case NavigationAction.CreateContact:
                case NavigationAction.CreateContactAndSend:
                    CreateHelpdeskMesssage createHelpDeskPageFunction = (sender as SaveWindow).NavigationService.Content as CreateHelpdeskMesssage;

                    if (createHelpDeskPageFunction != null)
                        createHelpDeskPageFunction.AbortThreads();
                    break;
            }
        }
    }
}
