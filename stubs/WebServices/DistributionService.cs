// Stand-in for the product's distribution web service: answers GetMessage (the mail from an
// export) from the Store; the rest is not served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;

namespace WebServicesStandIn
{
    /// <summary>
    /// Only GetMessage answers, with the message the Store holds under that id, or null when none
    /// was added. Every other operation throws the FaultException from NotServed, whose text names
    /// the operation through CallerMemberName. One instance serves all calls concurrently, as the
    /// service behavior sets, so those answers rely on the Store's own lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class DistributionService : IDistributionService
    {
        private readonly Store store;

        internal DistributionService(Store store)
        {
            this.store = store;
        }

        public DistributionList[] GetAllDistributionLists(Guid administrationId) => throw NotServed.Fault();

        public DistributionList[] GetDistributionLists(DistributionListType type, string communicationChannel, Guid administrationId) => throw NotServed.Fault();

        public DistributionList[] GetDistributionListsByUsername(DistributionListType type, string communicationChannel, Guid administrationId, string username) => throw NotServed.Fault();

        public DistributionList GetDistributionListDetails(Guid distributionListId, Guid administrationId) => throw NotServed.Fault();

        public System.Data.DataTable GetView(DistributionList distributionList, string viewName, Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, bool? withMailingAddress, bool? withEmailAddress) => throw NotServed.Fault();

        public System.Data.DataTable GetViews(DistributionList[] distributionLists, string viewName, Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, bool? withMailingAddress, bool? withEmailAddress) => throw NotServed.Fault();

        public System.Data.DataTable GetViewWithCharacteristics(DistributionList distributionList, string viewName, Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, string[] characteristicNames, DateTime dateToFilter, bool? withMailingAddress, bool? withEmailAddress) => throw NotServed.Fault();

        public System.Data.DataTable GetViewsWithCharacteristics(DistributionList[] distributionLists, string viewName, Administration administration, bool ignoreDenyDuplicateMemberMailing, bool overruleBlockMailing, string[] characteristicNames, DateTime dateToFilter, bool? withMailingAddress, bool? withEmailAddress) => throw NotServed.Fault();

        public string[] GetTypesInDistributionList(DistributionList distributionList) => throw NotServed.Fault();

        public void CreateDistribution(Guid distributionListId, string communicationChannelName, string description, bool storeInSubjectDossier, bool storeInRelationDossier, System.Uri subjectDossierFileUri, IndividualDistribution[] partyMessages, Guid senderId, string distributionKindString) => throw NotServed.Fault();

        public string SentInvoiceMail(Guid distributionListId, string subject, string body, Guid administrationId, DistributionChoices distributionChoices, TestDetail testDetail) => throw NotServed.Fault();

        public string SentDistributionMail(Guid distributionListId, string subject, string body, Guid administrationId, DistributionChoices distributionChoices) => throw NotServed.Fault();

        public string SentDistributionMailToLists(Guid[] distributionListIds, string subject, string body, Guid administrationId, DistributionChoices distributionChoices, TestDetail testDetail) => throw NotServed.Fault();

        public int GetNumberOfMembersInPreviousMailings(Guid distributionListId) => throw NotServed.Fault();

        public void StartHolidayBalanceExpirationService() => throw NotServed.Fault();

        public Message GetMessage(Guid messageId) => store.GetMessage(messageId);

        public string GetEmailAddressesFromDistributionlist(Guid distributionListId, bool allMembersWithNoMailingAddress) => throw NotServed.Fault();

        public string SentDistributionMailToSelection(Guid selectionId, string subject, string body, Guid administrationId, DistributionChoices distributionChoices, TestDetail testDetail) => throw NotServed.Fault();

        public bool SentSMTPDistributionMailToLists(Guid[] distributionListIds, string from, string subject, string body, bool createDistribution, string view, string[] attachmentNames, Guid distributionId, bool ignoreDenyDuplicateMemberMailing, bool allMembersWithEmail) => throw NotServed.Fault();

        public string SendSMTPDistributionMailToLists(Guid[] distributionListIds, string from, string subject, string body, DistributionChoices distributionChoices, System.Collections.Generic.Dictionary<string, byte[]> attachments, Guid distributionId, bool attachmentsProvided, TestDetail testDetail) => throw NotServed.Fault();

        public int UpdateAndPersistDistributionList(Guid distributionListId) => throw NotServed.Fault();

        public int UpdateDistributionList(Guid distributionListId) => throw NotServed.Fault();

        public int GetCurrentDistributionListMemberCount(Guid distributionListId) => throw NotServed.Fault();

        public Guid[] GetPartyIdsFromDistributionlistWithDossier(Guid distributionListId, string selectedCommunicationChannelName, Guid administrationId) => throw NotServed.Fault();

        public Guid[] GetPartyIdsFromSelectionWithDossier(Guid selectionId, Guid administrationId) => throw NotServed.Fault();

        public SpJobInformation[] GetJobInformation(string jobName) => throw NotServed.Fault();

        public void ScheduleJob(SpJobInformation spJobInformation) => throw NotServed.Fault();

        public void StartDistributionListUpdate() => throw NotServed.Fault();
    }
}
