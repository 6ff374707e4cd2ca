// Stand-in for the product's document-management web service: nothing here reaches it without a
// window, so no operation is served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;

namespace WebServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class DocumentManagementService : IDocumentManagementService
    {

        public Dossier GetDossierByUri(System.Uri dossierUri) => throw NotServed.Fault();

        public Dossier GetDossierById(Guid dossierId) => throw NotServed.Fault();

        public Dossier CreatePartyDossier(Guid partyId, Guid administrationId) => throw NotServed.Fault();

        public void AddFileToDocumentLibraryWithOverwrite(string uploadPath, string fileName, string fileContents, string username, bool overwriteExistingFile) => throw NotServed.Fault();

        public void AddFileToDocumentLibrary(string uploadPath, string fileName, string fileContents) => throw NotServed.Fault();

        public bool AddFileToDocumentLibraryWithCredentials(string uploadPath, string fileName, string fileContents, string username, DateTime created) => throw NotServed.Fault();

        public bool AddFileToDocumentLibraryWithIdentityName(string uploadPath, string fileName, string fileContents, string identityName, DateTime created) => throw NotServed.Fault();

        public void AddFileToDatabase(Guid messageId, string fileName, string fileContents) => throw NotServed.Fault();

        public bool CheckInFile(string siteCollectionUrl, string documentPath, string checkInComment, string checkInType, string username) => throw NotServed.Fault();

        public bool CheckInFileElevated(string documentPath, string checkInComment, string checkInType) => throw NotServed.Fault();

        public bool CheckOutFile(string siteCollectionUrl, string documentPath, string username) => throw NotServed.Fault();

        public bool IsFileCheckedOut(string documentPath) => throw NotServed.Fault();

        public bool CheckCheckoutRequiredItemFromList(string documentLibraryUrl, Guid documentLibraryId) => throw NotServed.Fault();

        public void DeleteFileFromDocumentLibrary(string deletePath, string fileName) => throw NotServed.Fault();

        public string[] GetAttachments(string portal, string documentLibraryName, string folderName) => throw NotServed.Fault();

        public string[] GetFilesBasedOnUrl(string url) => throw NotServed.Fault();

        public byte[] GetInvoiceFromDocumentLibrary(Guid invoiceId, string format, string suffix) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, bool> CheckWhetherInvoiceReportsExist(string[] invoiceIds, bool? suffixBased) => throw NotServed.Fault();

        public string CollectModifiedItemsAndSendNotification(Guid partyNotificationId, string testEmailAddress, int? maxNumberOfMessages) => throw NotServed.Fault();

        public string GetDossierContents(string documentLibraryUrl, string userId, bool readOnly) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, string> GetPartyDossiers(string url, string identityName, Guid administrationId, string partyType) => throw NotServed.Fault();

        public TemplateSettings[] GetAllTemplateSettings() => throw NotServed.Fault();

        public TemplateSettings GetTemplateSetting(string documentLibraryPath) => throw NotServed.Fault();

        public void DeleteFolderWithinDossier(string siteUrl, string documentLibraryUrl, string folderName) => throw NotServed.Fault();

        public void UpdateFolders(string siteUrl, Guid listId, int folderIdToSkipFromXML) => throw NotServed.Fault();

        public Guid FolderExistsWithinDossier(string siteUrl, string documentLibraryUrl, string folderName) => throw NotServed.Fault();

        public string AddOrEditFolder(string siteUrl, string documentLibraryUrl, Guid wccDossierId, Guid folderId, string folderName, bool isInsert, string username) => throw NotServed.Fault();

        public System.Xml.Linq.XElement GetPortalStructureNode(out bool maxExceeded, string portalUrl, string relativeWebUrl, Guid administrationId, string userId) => throw NotServed.Fault();

        public System.Xml.Linq.XElement GetPortalStructureDossierNode(string portalUrl, Guid dossierId, Guid administrationId, string userId) => throw NotServed.Fault();

        public System.Xml.Linq.XElement SearchPortalStructure(out bool maxExceeded, string portalUrl, string searchString, Guid administrationId, string userId) => throw NotServed.Fault();

        public Cookie GetCookieForSite(string siteUrl, string userName, string password) => throw NotServed.Fault();

        public bool[] CheckItemsExistInListById(string uri, Guid documentLibraryId, string[] filenames) => throw NotServed.Fault();

        public string GetDocNumberFromFile(string listUri, string siteCollectionUrl, string fileName, string listName, Guid listId) => throw NotServed.Fault();

        public string SetDocumentNumber(string listUri, string siteCollectionUrl, string fileName, double documentNumber, string username) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, bool> GetWccPropertiesForList(string url, string listName) => throw NotServed.Fault();

        public void SetWccPropertiesOnListItem(System.Collections.Generic.Dictionary<string, object> sender, System.Collections.Generic.Dictionary<string, object> receiver, bool multipleReceivers, bool sent, string listUri, string siteCollectionUrl, string fileName, string listName, Guid listId, bool setContentType, string username) => throw NotServed.Fault();

        public int GetItemIdFromListId(string uri, Guid id, string filename) => throw NotServed.Fault();

        public KeyValuePairOfstringstring[] GetPropertyValuesForDocument(string documentPath, string documentName, string[] propertiesToGet) => throw NotServed.Fault();

        public bool WebUrlExists(string url) => throw NotServed.Fault();

        public Guid DocumentLibraryExists(string url) => throw NotServed.Fault();

        public bool DossierUrlExists(string schemeAndAuthority, string webUrlDossier, string dossierName) => throw NotServed.Fault();

        public Dossier UpdateDocumentLibrary(bool isInsert, string schemeAndAuthority, Dossier dossierToUpdate) => throw NotServed.Fault();

        public void DeleteDocumentLibrary(string schemeAndAuthority, Dossier dossierToDelete) => throw NotServed.Fault();

        public void MigrateDossierContent(string schemeAndAuthority, Dossier dossierToMigrate, string targetDossierUrl) => throw NotServed.Fault();

        public Document[] GetDocuments(string url, string userId) => throw NotServed.Fault();

        public void StartDossierConsistencyCheckerJob(string possibleSiteUrls) => throw NotServed.Fault();

        public byte[] GenerateReport(string reportPath, System.Collections.Generic.Dictionary<string, string> parameters, string format) => throw NotServed.Fault();
    }
}
