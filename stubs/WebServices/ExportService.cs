// Stand-in for the product's export web service: nothing here reaches it without a window, so no
// operation is served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.ExportServiceWS;

namespace WebServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class ExportService : IExportService
    {

        public SelectionSet[] GetAllSelectionSets(Guid administrationId) => throw NotServed.Fault();

        public SelectionSet[] GetSelectionSets(string targetType, Guid administrationId) => throw NotServed.Fault();

        public Selection[] GetSelections(SelectionSet selectionSet) => throw NotServed.Fault();

        public Selection[] GetSelectionsForType(string targetType, Guid administrationId) => throw NotServed.Fault();

        public Selection[] GetOrphanedSelections(string targetType) => throw NotServed.Fault();

        public System.Data.DataTable GetView(Selection selection, string viewName, Administration administration) => throw NotServed.Fault();

        public System.Data.DataTable ApplyView(Guid businessObjectId, string viewName, Guid administrationId) => throw NotServed.Fault();

        public string[] GetSqlFunctionsForViews(string targetType) => throw NotServed.Fault();

        public string[] GetSelectionSqlFunctions() => throw NotServed.Fault();

        public string[] GetSqlViewColumns(string viewName) => throw NotServed.Fault();

        public CharacteristicDetail[] GetCharacteristicColumnsForSelection(Selection selection, Guid administrationId) => throw NotServed.Fault();

        public CharacteristicDetail[] GetCharacteristicColumns(string targetType, Guid objectId, Guid administrationId) => throw NotServed.Fault();

        public System.Data.DataTable GetCharacteristicColumnValues(string targetType, string[] characteristicNames, Guid objectId, DateTime dateToFilter) => throw NotServed.Fault();

        public System.Data.DataTable GetViewWithCharacterictics(Selection selection, string viewName, Administration administration, string[] characteristicNames, DateTime dateToFilter) => throw NotServed.Fault();
    }
}
