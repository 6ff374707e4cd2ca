namespace Welrero.CommunicationCentre.WebClients.CoreServiceWS {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="RetrievalMethod", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Int" +
        "egration")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RetrievalMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OnlySimpleProperties = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelationalMembersWithoutCollections = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataStore = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Optimized = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CoreServiceWS.ICoreService")]
    public interface ICoreService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyIdBasedOnCurrentUser", ReplyAction="http://tempuri.org/ICoreService/GetPartyIdBasedOnCurrentUserResponse")]
        System.Guid GetPartyIdBasedOnCurrentUser();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyIdBasedOnUsername", ReplyAction="http://tempuri.org/ICoreService/GetPartyIdBasedOnUsernameResponse")]
        System.Guid GetPartyIdBasedOnUsername(string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyDetails", ReplyAction="http://tempuri.org/ICoreService/GetPartyDetailsResponse")]
        System.Xml.Linq.XElement GetPartyDetails(string userName, string password, string administrationName, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyDetailsBasedOnUserName", ReplyAction="http://tempuri.org/ICoreService/GetPartyDetailsBasedOnUserNameResponse")]
        System.Xml.Linq.XElement GetPartyDetailsBasedOnUserName(string userName, string administrationName, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyDetailsBasedOnChamberOfCommerceNumber", ReplyAction="http://tempuri.org/ICoreService/GetPartyDetailsBasedOnChamberOfCommerceNumberResponse")]
        System.Xml.Linq.XElement GetPartyDetailsBasedOnChamberOfCommerceNumber(string chamberOfCommerceNumber, string administrationName, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetAdministrationsFromCurrentUser", ReplyAction="http://tempuri.org/ICoreService/GetAdministrationsFromCurrentUserResponse")]
        Welrero.CommunicationCentre.WebClients.CoreServiceWS.Administration[] GetAdministrationsFromCurrentUser();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetAdministrationsFromUsername", ReplyAction="http://tempuri.org/ICoreService/GetAdministrationsFromUsernameResponse")]
        Welrero.CommunicationCentre.WebClients.CoreServiceWS.Administration[] GetAdministrationsFromUsername(string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartyIdBasedOnAddress", ReplyAction="http://tempuri.org/ICoreService/GetPartyIdBasedOnAddressResponse")]
        System.Guid GetPartyIdBasedOnAddress(string address, string adresType, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartiesBasedOnUsername", ReplyAction="http://tempuri.org/ICoreService/GetPartiesBasedOnUsernameResponse")]
        System.Collections.Generic.Dictionary<string, object>[] GetPartiesBasedOnUsername(string userName, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetPartiesBasedOnEmailAddress", ReplyAction="http://tempuri.org/ICoreService/GetPartiesBasedOnEmailAddressResponse")]
        System.Collections.Generic.Dictionary<string, object>[] GetPartiesBasedOnEmailAddress(string emailAddress, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetAdministrationForWeb", ReplyAction="http://tempuri.org/ICoreService/GetAdministrationForWebResponse")]
        System.Guid GetAdministrationForWeb(string webUrl);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/FetchBusinesObjectData", ReplyAction="http://tempuri.org/ICoreService/FetchBusinesObjectDataResponse")]
        System.Collections.Generic.Dictionary<string, object>[] FetchBusinesObjectData(string boTypeString, string expression, bool multipleResults, Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod retrievalMethod);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/FetchBusinesObjectDataUntilMaximumResults", ReplyAction="http://tempuri.org/ICoreService/FetchBusinesObjectDataUntilMaximumResultsResponse")]
        System.Collections.Generic.Dictionary<string, object>[] FetchBusinesObjectDataUntilMaximumResults(string boTypeString, string expression, Welrero.CommunicationCentre.WebClients.CoreServiceWS.RetrievalMethod retrievalMethod, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/UpdateBusinessObject", ReplyAction="http://tempuri.org/ICoreService/UpdateBusinessObjectResponse")]
        System.Collections.Generic.Dictionary<string, object> UpdateBusinessObject(string boTypeString, System.Guid id, System.Collections.Generic.Dictionary<string, object> businessObjectChanges);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/SearchParties", ReplyAction="http://tempuri.org/ICoreService/SearchPartiesResponse")]
        System.Collections.Generic.Dictionary<string, object>[] SearchParties(string name, string number, string place, string addressTypeOption, bool searchOrganization, System.Guid administrationId, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/SearchPartiesForDossiers", ReplyAction="http://tempuri.org/ICoreService/SearchPartiesForDossiersResponse")]
        System.Collections.Generic.Dictionary<string, object>[] SearchPartiesForDossiers(string name, int number, string place, System.Guid administrationId, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetDossiersFromPartyEmailAddress", ReplyAction="http://tempuri.org/ICoreService/GetDossiersFromPartyEmailAddressResponse")]
        System.Collections.Generic.Dictionary<string, object>[] GetDossiersFromPartyEmailAddress(string emailAddress, System.Guid administrationId, bool searchPartyBasedOnObjectName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetDossiersFromParty", ReplyAction="http://tempuri.org/ICoreService/GetDossiersFromPartyResponse")]
        System.Collections.Generic.Dictionary<string, object>[] GetDossiersFromParty(System.Collections.Generic.Dictionary<string, object> party, System.Guid administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetSettingsForNameSpace", ReplyAction="http://tempuri.org/ICoreService/GetSettingsForNameSpaceResponse")]
        System.Collections.Generic.Dictionary<string, string> GetSettingsForNameSpace(string nameSpace);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/CheckSharePointSite", ReplyAction="http://tempuri.org/ICoreService/CheckSharePointSiteResponse")]
        bool CheckSharePointSite(string siteCollectionUrl, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetSiteCollection", ReplyAction="http://tempuri.org/ICoreService/GetSiteCollectionResponse")]
        string GetSiteCollection(string siteUrl);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/StartDeduplication", ReplyAction="http://tempuri.org/ICoreService/StartDeduplicationResponse")]
        void StartDeduplication();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/HasUserAccessToContextMenuItem", ReplyAction="http://tempuri.org/ICoreService/HasUserAccessToContextMenuItemResponse")]
        bool HasUserAccessToContextMenuItem(out string actualUrl, string userId, string contextMenuItem, string url, string typeName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/WebExists", ReplyAction="http://tempuri.org/ICoreService/WebExistsResponse")]
        bool WebExists(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetProcessConnection", ReplyAction="http://tempuri.org/ICoreService/GetProcessConnectionResponse")]
        string GetProcessConnection(string code, string sourceProcess, string businessObjectId, System.Collections.Generic.Dictionary<string, string> parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetProcessConnections", ReplyAction="http://tempuri.org/ICoreService/GetProcessConnectionsResponse")]
        string GetProcessConnections(string code, string sourceProcess, string businessObjectId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetMenuItems", ReplyAction="http://tempuri.org/ICoreService/GetMenuItemsResponse")]
        string GetMenuItems(string webpartTypeName, System.Guid businessObjectId, string administrationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoreService/GetMenuItemsByUserId", ReplyAction="http://tempuri.org/ICoreService/GetMenuItemsByUserIdResponse")]
        string GetMenuItemsByUserId(string webpartTypeName, System.Guid businessObjectId, string administrationId, string userid);
    }
}
