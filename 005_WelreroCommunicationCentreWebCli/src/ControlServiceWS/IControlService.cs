namespace Welrero.CommunicationCentre.WebClients.ControlServiceWS {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="ControlServiceWS.IControlService")]
    public interface IControlService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetActions", ReplyAction="urn:IControlService/GetActionsResponse")]
        Response GetActions(string uniqueId, string typename, string businessObjectId, string currentUrl, string administrationId, string timestamp, string identityName, string pagesToExclude);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetActionsInternal", ReplyAction="urn:IControlService/GetActionsInternalResponse")]
        Response GetActionsInternal(string uniqueId, string typename, string businessObjectId, string currentUrl, string administrationId, string timestamp, string identityName, string pagesToExclude);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetMetadata", ReplyAction="urn:IControlService/GetMetadataResponse")]
        Response GetMetadata(string uniqueId, string typename, string businessObjectId, string timestamp);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetPopup", ReplyAction="urn:IControlService/GetPopupResponse")]
        string GetPopup(string viewDefinitionUrl, string viewName, string businessObjectId, string transience);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetWebPartActions", ReplyAction="urn:IControlService/GetWebPartActionsResponse")]
        Response GetWebPartActions(string uniqueId, string typename, string currentUrl, string administrationId, string timestamp, string identityName);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetWebPartActionsInternal", ReplyAction="urn:IControlService/GetWebPartActionsInternalResponse")]
        Response GetWebPartActionsInternal(string uniqueId, string typename, string currentUrl, string administrationId, string timestamp, string identityName);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/EnableDocumentCustomAction", ReplyAction="urn:IControlService/EnableDocumentCustomActionResponse")]
        bool EnableDocumentCustomAction(string webUrl, string documentLibaryId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/DetermineActionButtonStates", ReplyAction="urn:IControlService/DetermineActionButtonStatesResponse")]
        string DetermineActionButtonStates(string validationSelectionName, System.Guid businessObjectId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetAddress", ReplyAction="urn:IControlService/GetAddressResponse")]
        string GetAddress(string addressEditorId, string postalCode, string streetNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetNameAndAddressByProperty", ReplyAction="urn:IControlService/GetNameAndAddressByPropertyResponse")]
        Welrero.CommunicationCentre.WebClients.ControlServiceWS.NameAndAddress GetNameAndAddressByProperty(string typeName, string propertyName, string propertyValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/GetDataView", ReplyAction="urn:IControlService/GetDataViewResponse")]
        string GetDataView(string selectionId, string searchValue, string viewId, string transience, string organizationNumber, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:IControlService/CheckWhetherInvoiceReportsExist", ReplyAction="urn:IControlService/CheckWhetherInvoiceReportsExistResponse")]
        System.Collections.Generic.Dictionary<string, bool> CheckWhetherInvoiceReportsExist(string[] invoiceIds, string invoiceReportSiteUrl, System.Nullable<bool> suffixBased);
    }
}
