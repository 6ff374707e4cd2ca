namespace Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS {
    using System.Data;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DocumentManagementServiceWS.IDocument" +
        "ManagementService")]
    public interface IDocumentManagementService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetDossierByUri", ReplyAction="http://tempuri.org/IDocumentManagementService/GetDossierByUriResponse")]
        Dossier GetDossierByUri(System.Uri dossierUri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetDossierById", ReplyAction="http://tempuri.org/IDocumentManagementService/GetDossierByIdResponse")]
        Dossier GetDossierById(System.Guid dossierId);


        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CreatePartyDossier", ReplyAction="http://tempuri.org/IDocumentManagementService/CreatePartyDossierResponse")]
        Dossier CreatePartyDossier(System.Guid partyId, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithOverwrit" +
            "e", ReplyAction="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithOverwrit" +
            "eResponse")]
        void AddFileToDocumentLibraryWithOverwrite(string uploadPath, string fileName, string fileContents, string username, bool overwriteExistingFile);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibrary", ReplyAction="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryResponse")]
        void AddFileToDocumentLibrary(string uploadPath, string fileName, string fileContents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithCredentials", ReplyAction="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithCredentialsR" +
            "esponse")]
        bool AddFileToDocumentLibraryWithCredentials(string uploadPath, string fileName, string fileContents, string username, System.DateTime created);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithIdentit" +
            "yName", ReplyAction="http://tempuri.org/IDocumentManagementService/AddFileToDocumentLibraryWithIdentit" +
            "yNameResponse")]
        bool AddFileToDocumentLibraryWithIdentityName(string uploadPath, string fileName, string fileContents, string identityName, System.DateTime created);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddFileToDatabase", ReplyAction="http://tempuri.org/IDocumentManagementService/AddFileToDatabaseResponse")]
        void AddFileToDatabase(System.Guid messageId, string fileName, string fileContents);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckInFile", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckInFileResponse")]
        bool CheckInFile(string siteCollectionUrl, string documentPath, string checkInComment, string checkInType, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckInFileElevated", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckInFileElevatedResponse")]
        bool CheckInFileElevated(string documentPath, string checkInComment, string checkInType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckOutFile", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckOutFileResponse")]
        bool CheckOutFile(string siteCollectionUrl, string documentPath, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/IsFileCheckedOut", ReplyAction="http://tempuri.org/IDocumentManagementService/IsFileCheckedOutResponse")]
        bool IsFileCheckedOut(string documentPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckCheckoutRequiredItemFromList", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckCheckoutRequiredItemFromListRe" +
            "sponse")]
        bool CheckCheckoutRequiredItemFromList(string documentLibraryUrl, System.Guid documentLibraryId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/DeleteFileFromDocumentLibrary", ReplyAction="http://tempuri.org/IDocumentManagementService/DeleteFileFromDocumentLibraryRes" +
            "ponse")]
        void DeleteFileFromDocumentLibrary(string deletePath, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetAttachments", ReplyAction="http://tempuri.org/IDocumentManagementService/GetAttachmentsResponse")]
        string[] GetAttachments(string portal, string documentLibraryName, string folderName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetFilesBasedOnUrl", ReplyAction="http://tempuri.org/IDocumentManagementService/GetFilesBasedOnUrlResponse")]
        string[] GetFilesBasedOnUrl(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetInvoiceFromDocumentLibrary", ReplyAction="http://tempuri.org/IDocumentManagementService/GetInvoiceFromDocumentLibraryRes" +
            "ponse")]
        byte[] GetInvoiceFromDocumentLibrary(System.Guid invoiceId, string format, string suffix);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckWhetherInvoiceReportsExist", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckWhetherInvoiceReportsExistRes" +
            "ponse")]
        System.Collections.Generic.Dictionary<string, bool> CheckWhetherInvoiceReportsExist(string[] invoiceIds, System.Nullable<bool> suffixBased);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CollectModifiedItemsAndSendNotific" +
            "ation", ReplyAction="http://tempuri.org/IDocumentManagementService/CollectModifiedItemsAndSendNotific" +
            "ationResponse")]
        string CollectModifiedItemsAndSendNotification(System.Guid partyNotificationId, string testEmailAddress, System.Nullable<int> maxNumberOfMessages);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetDossierContents", ReplyAction="http://tempuri.org/IDocumentManagementService/GetDossierContentsResponse")]
        string GetDossierContents(string documentLibraryUrl, string userId, bool readOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetPartyDossiers", ReplyAction="http://tempuri.org/IDocumentManagementService/GetPartyDossiersResponse")]
        System.Collections.Generic.Dictionary<string, string> GetPartyDossiers(string url, string identityName, System.Guid administrationId, string partyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetAllTemplateSettings", ReplyAction="http://tempuri.org/IDocumentManagementService/GetAllTemplateSettingsResponse")]
        TemplateSettings[] GetAllTemplateSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetTemplateSetting", ReplyAction="http://tempuri.org/IDocumentManagementService/GetTemplateSettingResponse")]
        TemplateSettings GetTemplateSetting(string documentLibraryPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/DeleteFolderWithinDossier", ReplyAction="http://tempuri.org/IDocumentManagementService/DeleteFolderWithinDossierRespo" +
            "nse")]
        void DeleteFolderWithinDossier(string siteUrl, string documentLibraryUrl, string folderName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/UpdateFolders", ReplyAction="http://tempuri.org/IDocumentManagementService/UpdateFoldersResponse")]
        void UpdateFolders(string siteUrl, System.Guid listId, int folderIdToSkipFromXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/FolderExistsWithinDossier", ReplyAction="http://tempuri.org/IDocumentManagementService/FolderExistsWithinDossierRes" +
            "ponse")]
        System.Guid FolderExistsWithinDossier(string siteUrl, string documentLibraryUrl, string folderName);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/AddOrEditFolder", ReplyAction="http://tempuri.org/IDocumentManagementService/AddOrEditFolderResponse")]
        string AddOrEditFolder(string siteUrl, string documentLibraryUrl, System.Guid wccDossierId, System.Guid folderId, string folderName, bool isInsert, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetPortalStructureNode", ReplyAction="http://tempuri.org/IDocumentManagementService/GetPortalStructureNodeResponse")]
        System.Xml.Linq.XElement GetPortalStructureNode(out bool maxExceeded, string portalUrl, string relativeWebUrl, System.Guid administrationId, string userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetPortalStructureDossierNode", ReplyAction="http://tempuri.org/IDocumentManagementService/GetPortalStructureDossierNodeRespon" +
            "se")]
        System.Xml.Linq.XElement GetPortalStructureDossierNode(string portalUrl, System.Guid dossierId, System.Guid administrationId, string userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/SearchPortalStructure", ReplyAction="http://tempuri.org/IDocumentManagementService/SearchPortalStructureResponse")]
        System.Xml.Linq.XElement SearchPortalStructure(out bool maxExceeded, string portalUrl, string searchString, System.Guid administrationId, string userId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetCookieForSite", ReplyAction="http://tempuri.org/IDocumentManagementService/GetCookieForSiteResponse")]
        Cookie GetCookieForSite(string siteUrl, string userName, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/CheckItemsExistInListById", ReplyAction="http://tempuri.org/IDocumentManagementService/CheckItemsExistInListByIdResp" +
            "onse")]
        bool[] CheckItemsExistInListById(string uri, System.Guid documentLibraryId, string[] filenames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetDocNumberFromFile", ReplyAction="http://tempuri.org/IDocumentManagementService/GetDocNumberFromFileResponse")]
        string GetDocNumberFromFile(string listUri, string siteCollectionUrl, string fileName, string listName, System.Guid listId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/SetDocumentNumber", ReplyAction="http://tempuri.org/IDocumentManagementService/SetDocumentNumberResponse")]
        string SetDocumentNumber(string listUri, string siteCollectionUrl, string fileName, double documentNumber, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetWccPropertiesForList", ReplyAction="http://tempuri.org/IDocumentManagementService/GetWccPropertiesForListResponse")]
        System.Collections.Generic.Dictionary<string, bool> GetWccPropertiesForList(string url, string listName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/SetWccPropertiesOnListItem", ReplyAction="http://tempuri.org/IDocumentManagementService/SetWccPropertiesOnListItemRespons" +
            "e")]
        void SetWccPropertiesOnListItem(System.Collections.Generic.Dictionary<string, object> sender, System.Collections.Generic.Dictionary<string, object> receiver, bool multipleReceivers, bool sent, string listUri, string siteCollectionUrl, string fileName, string listName, System.Guid listId, bool setContentType, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetItemIdFromListId", ReplyAction="http://tempuri.org/IDocumentManagementService/GetItemIdFromListIdResponse")]
        int GetItemIdFromListId(string uri, System.Guid id, string filename);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetPropertyValuesForDocument", ReplyAction="http://tempuri.org/IDocumentManagementService/GetPropertyValuesForDocumentRespo" +
            "nse")]
        KeyValuePairOfstringstring[] GetPropertyValuesForDocument(string documentPath, string documentName, string[] propertiesToGet);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/WebUrlExists", ReplyAction="http://tempuri.org/IDocumentManagementService/WebUrlExistsResponse")]
        bool WebUrlExists(string url);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/DocumentLibraryExists", ReplyAction="http://tempuri.org/IDocumentManagementService/DocumentLibraryExistsResponse")]
        System.Guid DocumentLibraryExists(string url);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/DossierUrlExists", ReplyAction="http://tempuri.org/IDocumentManagementService/DossierUrlExistsResponse")]
        bool DossierUrlExists(string schemeAndAuthority, string webUrlDossier, string dossierName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/UpdateDocumentLibrary", ReplyAction="http://tempuri.org/IDocumentManagementService/UpdateDocumentLibraryResponse")]
        Dossier UpdateDocumentLibrary(bool isInsert, string schemeAndAuthority, Dossier dossierToUpdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/DeleteDocumentLibrary", ReplyAction="http://tempuri.org/IDocumentManagementService/DeleteDocumentLibraryResponse")]
        void DeleteDocumentLibrary(string schemeAndAuthority, Dossier dossierToDelete);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/MigrateDossierContent", ReplyAction="http://tempuri.org/IDocumentManagementService/MigrateDossierContentResponse")]
        void MigrateDossierContent(string schemeAndAuthority, Dossier dossierToMigrate, string targetDossierUrl);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GetDocuments", ReplyAction="http://tempuri.org/IDocumentManagementService/GetDocumentsResponse")]
        Document[] GetDocuments(string url, string userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/StartDossierConsistencyCheckerJo" +
            "b", ReplyAction="http://tempuri.org/IDocumentManagementService/StartDossierConsistencyCheckerJo" +
            "bResponse")]
        void StartDossierConsistencyCheckerJob(string possibleSiteUrls);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagementService/GenerateReport", ReplyAction="http://tempuri.org/IDocumentManagementService/GenerateReportResponse")]
        byte[] GenerateReport(string reportPath, System.Collections.Generic.Dictionary<string, string> parameters, string format);
    }
}
namespace Welrero.CommunicationCentre.WebClients.ExportServiceWS {
    using System.Data;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ExportServiceWS.IExportService")]
    public interface IExportService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetAllSelectionSets", ReplyAction="http://tempuri.org/IExportService/GetAllSelectionSetsResponse")]
        SelectionSet[] GetAllSelectionSets(System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSelectionSets", ReplyAction="http://tempuri.org/IExportService/GetSelectionSetsResponse")]
        SelectionSet[] GetSelectionSets(string targetType, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSelections", ReplyAction="http://tempuri.org/IExportService/GetSelectionsResponse")]
        Selection[] GetSelections(SelectionSet selectionSet);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSelectionsForType", ReplyAction="http://tempuri.org/IExportService/GetSelectionsForTypeResponse")]
        Selection[] GetSelectionsForType(string targetType, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetOrphanedSelections", ReplyAction="http://tempuri.org/IExportService/GetOrphanedSelectionsResponse")]
        Selection[] GetOrphanedSelections(string targetType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetView", ReplyAction="http://tempuri.org/IExportService/GetViewResponse")]
        System.Data.DataTable GetView(Selection selection, string viewName, Administration administration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/ApplyView", ReplyAction="http://tempuri.org/IExportService/ApplyViewResponse")]
        System.Data.DataTable ApplyView(System.Guid businessObjectId, string viewName, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSqlFunctionsForViews", ReplyAction="http://tempuri.org/IExportService/GetSqlFunctionsForViewsResponse")]
        string[] GetSqlFunctionsForViews(string targetType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSelectionSqlFunctions", ReplyAction="http://tempuri.org/IExportService/GetSelectionSqlFunctionsResponse")]
        string[] GetSelectionSqlFunctions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetSqlViewColumns", ReplyAction="http://tempuri.org/IExportService/GetSqlViewColumnsResponse")]
        string[] GetSqlViewColumns(string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetCharacteristicColumnsForSelection", ReplyAction="http://tempuri.org/IExportService/GetCharacteristicColumnsForSelectionRes" +
            "ponse")]
        CharacteristicDetail[] GetCharacteristicColumnsForSelection(Selection selection, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetCharacteristicColumns", ReplyAction="http://tempuri.org/IExportService/GetCharacteristicColumnsResponse")]
        CharacteristicDetail[] GetCharacteristicColumns(string targetType, System.Guid objectId, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetCharacteristicColumnValues", ReplyAction="http://tempuri.org/IExportService/GetCharacteristicColumnValuesResponse")]
        System.Data.DataTable GetCharacteristicColumnValues(string targetType, string[] characteristicNames, System.Guid objectId, System.DateTime dateToFilter);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IExportService/GetViewWithCharacterictics", ReplyAction="http://tempuri.org/IExportService/GetViewWithCharactericticsResponse")]
        System.Data.DataTable GetViewWithCharacterictics(Selection selection, string viewName, Administration administration, string[] characteristicNames, System.DateTime dateToFilter);
    }
}
namespace Welrero.CommunicationCentre.WebClients.MeetingServiceWS {
    using System.Data;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MeetingServiceWS.IMeetingService")]
    public interface IMeetingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeetingService/SentMeetingMailMessages", ReplyAction="http://tempuri.org/IMeetingService/SentMeetingMailMessagesResponse")]
        string SentMeetingMailMessages(System.Guid meetingId, string subject, string body, System.Guid administrationId, MeetingDistributionChoices meetingDistributionChoices, TestDetail testDetail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeetingService/GetMeetings", ReplyAction="http://tempuri.org/IMeetingService/GetMeetingsResponse")]
        Meeting[] GetMeetings(FetchMeetingAction fetchAction, bool loadSubmeetings, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeetingService/GetView", ReplyAction="http://tempuri.org/IMeetingService/GetViewResponse")]
        System.Data.DataTable GetView(Meeting meeting, string viewName, MeetingMailType meetingMailCase, bool onlyParticipantsWithoutEmail, Administration administration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeetingService/GetViewWithCharacterictics", ReplyAction="http://tempuri.org/IMeetingService/GetViewWithCharactericticsResponse")]
        System.Data.DataTable GetViewWithCharacterictics(Meeting meeting, string viewName, MeetingMailType meetingMailCase, bool onlyParticipantsWithoutEmail, Administration administration, string[] characteristicNames, System.DateTime dateToFilter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeetingService/GetMeetingPartyIdsToHandle", ReplyAction="http://tempuri.org/IMeetingService/GetMeetingPartyIdsToHandleResponse")]
        System.Guid[] GetMeetingPartyIdsToHandle(System.Guid meetingId, string distributionKind);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FetchMeetingAction", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integrati" +
        "on")]
    public enum FetchMeetingAction {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unfinished = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EnquetesAndRegistrationsAndMeetingDistributions = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeetingMailType", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integrati" +
        "on")]
    public enum MeetingMailType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invitation = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Notification = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Reminder = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enquete = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InQueue = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="CandidateQueue")]
        CandidateInQueue = 5,
    }
}
namespace Welrero.CommunicationCentre.WebClients.WccLoggingService {
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WccLoggingService.ILoggingService")]
    public interface ILoggingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILoggingService/LogException", ReplyAction="http://tempuri.org/ILoggingService/LogExceptionResponse")]
        bool LogException(System.DateTime datetime, string customer, string user, string source, string userAgent, string url, string userError, string errorException, string stacktrace);
    }
}
