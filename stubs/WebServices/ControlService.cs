// Stand-in for the product's control web service: GetAddress as the REST GET the back end makes
// (GlobalExtensions.WebServiceMethods.CallRestWebService), answered from the Store's addresses:
// "{addressEditorId};#{street};#{postal code};#{place}", or the editor id alone for an unknown address.
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WebServicesStandIn
{
    [ServiceContract]
    internal interface IControlService
    {
        [OperationContract, WebGet]
        string GetAddress(string addressEditorId, string postalCode, string streetNumber);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class ControlService : IControlService
    {
        private readonly Store store;

        internal ControlService(Store store)
        {
            this.store = store;
        }

        public string GetAddress(string addressEditorId, string postalCode, string streetNumber)
        {
            string address = store.FindAddress(postalCode, streetNumber);
            return address == null ? addressEditorId : addressEditorId + ";#" + address;
        }
    }
}
