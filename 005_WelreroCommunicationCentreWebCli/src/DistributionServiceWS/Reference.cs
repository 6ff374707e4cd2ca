namespace Welrero.CommunicationCentre.WebClients.DistributionServiceWS {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DistributionServiceWS.IDistributionService")]
    public interface IDistributionService {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetAllDistributionLists", ReplyAction="http://tempuri.org/IDistributionService/GetAllDistributionListsResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList[] GetAllDistributionLists(System.Guid administrationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetDistributionLists", ReplyAction="http://tempuri.org/IDistributionService/GetDistributionListsResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList[] GetDistributionLists(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionListType type, string communicationChannel, System.Guid administrationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetDistributionListsByUsername", ReplyAction="http://tempuri.org/IDistributionService/GetDistributionListsByUsernameResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList[] GetDistributionListsByUsername(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionListType type, string communicationChannel, System.Guid administrationId, string username);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetDistributionListDetails", ReplyAction="http://tempuri.org/IDistributionService/GetDistributionListDetailsResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList GetDistributionListDetails(System.Guid distributionListId, System.Guid administrationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetView", ReplyAction="http://tempuri.org/IDistributionService/GetViewResponse")]
        System.Data.DataTable GetView(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList distributionList, string viewName, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, System.Nullable<bool> withMailingAddress, System.Nullable<bool> withEmailAddress);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetViews", ReplyAction="http://tempuri.org/IDistributionService/GetViewsResponse")]
        System.Data.DataTable GetViews(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList[] distributionLists, string viewName, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, System.Nullable<bool> withMailingAddress, System.Nullable<bool> withEmailAddress);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetViewWithCharacteristics", ReplyAction="http://tempuri.org/IDistributionService/GetViewWithCharacteristicsResponse")]
        System.Data.DataTable GetViewWithCharacteristics(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList distributionList, string viewName, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, string[] characteristicNames, System.DateTime dateToFilter, System.Nullable<bool> withMailingAddress, System.Nullable<bool> withEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetViewsWithCharacteristics", ReplyAction="http://tempuri.org/IDistributionService/GetViewsWithCharacteristicsResponse")]
        System.Data.DataTable GetViewsWithCharacteristics(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList[] distributionLists, string viewName, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, string[] characteristicNames, System.DateTime dateToFilter, System.Nullable<bool> withMailingAddress, System.Nullable<bool> withEmailAddress);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetTypesInDistributionList", ReplyAction="http://tempuri.org/IDistributionService/GetTypesInDistributionListResponse")]
        string[] GetTypesInDistributionList(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionList distributionList);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/CreateDistribution", ReplyAction="http://tempuri.org/IDistributionService/CreateDistributionResponse")]
        void CreateDistribution(System.Guid distributionListId, string communicationChannelName, string description, bool storeInSubjectDossier, bool storeInRelationDossier, System.Uri subjectDossierFileUri, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.IndividualDistribution[] partyMessages, System.Guid senderId, string distributionKindString);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SentInvoiceMail", ReplyAction="http://tempuri.org/IDistributionService/SentInvoiceMailResponse")]
        string SentInvoiceMail(System.Guid distributionListId, string subject, string body, System.Guid administrationId, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices distributionChoices, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail testDetail);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SentDistributionMail", ReplyAction="http://tempuri.org/IDistributionService/SentDistributionMailResponse")]
        string SentDistributionMail(System.Guid distributionListId, string subject, string body, System.Guid administrationId, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices distributionChoices);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SentDistributionMailToLists", ReplyAction="http://tempuri.org/IDistributionService/SentDistributionMailToListsResponse")]
        string SentDistributionMailToLists(System.Guid[] distributionListIds, string subject, string body, System.Guid administrationId, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices distributionChoices, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail testDetail);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetNumberOfMembersInPreviousMailings", ReplyAction="http://tempuri.org/IDistributionService/GetNumberOfMembersInPreviousMailingsResponse")]
        int GetNumberOfMembersInPreviousMailings(System.Guid distributionListId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/StartHolidayBalanceExpirationService", ReplyAction="http://tempuri.org/IDistributionService/StartHolidayBalanceExpirationServiceRespo" +
            "nse")]
        void StartHolidayBalanceExpirationService();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetMessage", ReplyAction="http://tempuri.org/IDistributionService/GetMessageResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Message GetMessage(System.Guid messageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetEmailAddressesFromDistributionlist", ReplyAction="http://tempuri.org/IDistributionService/GetEmailAddressesFromDistributionlistResp" +
            "onse")]
        string GetEmailAddressesFromDistributionlist(System.Guid distributionListId, bool allMembersWithNoMailingAddress);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SentDistributionMailToSelection", ReplyAction="http://tempuri.org/IDistributionService/SentDistributionMailToSelectionResponse")]
        string SentDistributionMailToSelection(System.Guid selectionId, string subject, string body, System.Guid administrationId, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices distributionChoices, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail testDetail);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SentSMTPDistributionMailToLists", ReplyAction="http://tempuri.org/IDistributionService/SentSMTPDistributionMailToListsResponse")]
        bool SentSMTPDistributionMailToLists(System.Guid[] distributionListIds, string from, string subject, string body, bool createDistribution, string view, string[] attachmentNames, System.Guid distributionId, bool ignoreDenyDuplicateMemberMailing, bool allMembersWithEmail);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/SendSMTPDistributionMailToLists", ReplyAction="http://tempuri.org/IDistributionService/SendSMTPDistributionMailToListsResponse" +
            "")]
        string SendSMTPDistributionMailToLists(System.Guid[] distributionListIds, string from, string subject, string body, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.DistributionChoices distributionChoices, System.Collections.Generic.Dictionary<string, byte[]> attachments, System.Guid distributionId, bool attachmentsProvided, Welrero.CommunicationCentre.WebClients.DistributionServiceWS.TestDetail testDetail);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/UpdateAndPersistDistributionList", ReplyAction="http://tempuri.org/IDistributionService/UpdateAndPersistDistributionListResponse" +
            "")]
        int UpdateAndPersistDistributionList(System.Guid distributionListId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/UpdateDistributionList", ReplyAction="http://tempuri.org/IDistributionService/UpdateDistributionListResponse")]
        int UpdateDistributionList(System.Guid distributionListId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetCurrentDistributionListMemberCount", ReplyAction="http://tempuri.org/IDistributionService/GetCurrentDistributionListMemberCountRes" +
            "ponse")]
        int GetCurrentDistributionListMemberCount(System.Guid distributionListId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetPartyIdsFromDistributionlistWithDossier" +
            "", ReplyAction="http://tempuri.org/IDistributionService/GetPartyIdsFromDistributionlistWithDossierResponse" +
            "")]
        System.Guid[] GetPartyIdsFromDistributionlistWithDossier(System.Guid distributionListId, string selectedCommunicationChannelName, System.Guid administrationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetPartyIdsFromSelectionWithDossier", ReplyAction="http://tempuri.org/IDistributionService/GetPartyIdsFromSelectionWithDossierResponse" +
            "")]
        System.Guid[] GetPartyIdsFromSelectionWithDossier(System.Guid selectionId, System.Guid administrationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/GetJobInformation", ReplyAction="http://tempuri.org/IDistributionService/GetJobInformationResponse")]
        Welrero.CommunicationCentre.WebClients.DistributionServiceWS.SpJobInformation[] GetJobInformation(string jobName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/ScheduleJob", ReplyAction="http://tempuri.org/IDistributionService/ScheduleJobResponse")]
        void ScheduleJob(Welrero.CommunicationCentre.WebClients.DistributionServiceWS.SpJobInformation spJobInformation);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDistributionService/StartDistributionListUpdate", ReplyAction="http://tempuri.org/IDistributionService/StartDistributionListUpdateResponse" +
            "")]
        void StartDistributionListUpdate();
    }
}
namespace Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CookieVariant", Namespace="http://schemas.datacontract.org/2004/07/System.Net")]
    public enum CookieVariant : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Plain = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rfc2109 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rfc2965 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = Rfc2109,
    }
}
