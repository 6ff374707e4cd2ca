// Stand-in for the product's core web service: answers from the Store what the add-ins ask
// without a window (site collection, add-in settings, administrations); the rest is not served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;

namespace WebServicesStandIn
{
    /// <summary>
    /// Four operations answer from the shared Store: the administrations whose user list holds the
    /// name (the current user's or the one passed, compared ignoring case), a copy of the settings
    /// of a namespace (empty for an unknown or null one), and the longest registered site
    /// collection that holds the url, or "" when none does. Every other operation throws the
    /// FaultException that NotServed builds, whose text names the operation through
    /// CallerMemberName.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class CoreService : ICoreService
    {
        private readonly Store store;

        internal CoreService(Store store)
        {
            this.store = store;
        }

        public Guid GetPartyIdBasedOnCurrentUser() => throw NotServed.Fault();

        public Guid GetPartyIdBasedOnUsername(string username) => throw NotServed.Fault();

        public System.Xml.Linq.XElement GetPartyDetails(string userName, string password, string administrationName, string viewName) => throw NotServed.Fault();

        public System.Xml.Linq.XElement GetPartyDetailsBasedOnUserName(string userName, string administrationName, string viewName) => throw NotServed.Fault();

        public System.Xml.Linq.XElement GetPartyDetailsBasedOnChamberOfCommerceNumber(string chamberOfCommerceNumber, string administrationName, string viewName) => throw NotServed.Fault();

        public Administration[] GetAdministrationsFromCurrentUser() => store.GetAdministrations(store.CurrentUser);

        public Administration[] GetAdministrationsFromUsername(string username) => store.GetAdministrations(username);

        public Guid GetPartyIdBasedOnAddress(string address, string adresType, Guid administrationId) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] GetPartiesBasedOnUsername(string userName, Guid administrationId) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] GetPartiesBasedOnEmailAddress(string emailAddress, Guid administrationId) => throw NotServed.Fault();

        public Guid GetAdministrationForWeb(string webUrl) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] FetchBusinesObjectData(string boTypeString, string expression, bool multipleResults, RetrievalMethod retrievalMethod) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] FetchBusinesObjectDataUntilMaximumResults(string boTypeString, string expression, RetrievalMethod retrievalMethod, int maxResults) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object> UpdateBusinessObject(string boTypeString, Guid id, System.Collections.Generic.Dictionary<string, object> businessObjectChanges) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] SearchParties(string name, string number, string place, string addressTypeOption, bool searchOrganization, Guid administrationId, int maxResults) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] SearchPartiesForDossiers(string name, int number, string place, Guid administrationId, int maxResults) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] GetDossiersFromPartyEmailAddress(string emailAddress, Guid administrationId, bool searchPartyBasedOnObjectName) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, object>[] GetDossiersFromParty(System.Collections.Generic.Dictionary<string, object> party, Guid administrationId) => throw NotServed.Fault();

        public System.Collections.Generic.Dictionary<string, string> GetSettingsForNameSpace(string nameSpace) => store.GetSettings(nameSpace);

        public bool CheckSharePointSite(string siteCollectionUrl, string username) => throw NotServed.Fault();

        public string GetSiteCollection(string siteUrl) => store.FindSiteCollection(siteUrl);

        public void StartDeduplication() => throw NotServed.Fault();

        public bool HasUserAccessToContextMenuItem(out string actualUrl, string userId, string contextMenuItem, string url, string typeName) => throw NotServed.Fault();

        public bool WebExists(string url) => throw NotServed.Fault();

        public string GetProcessConnection(string code, string sourceProcess, string businessObjectId, System.Collections.Generic.Dictionary<string, string> parameters) => throw NotServed.Fault();

        public string GetProcessConnections(string code, string sourceProcess, string businessObjectId) => throw NotServed.Fault();

        public string GetMenuItems(string webpartTypeName, Guid businessObjectId, string administrationId) => throw NotServed.Fault();

        public string GetMenuItemsByUserId(string webpartTypeName, Guid businessObjectId, string administrationId, string userid) => throw NotServed.Fault();
    }
}
