// Stand-in for the product's web services: the answer to an operation the stand-in does not serve.
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace WebServicesStandIn
{
    internal static class NotServed
    {
        internal static FaultException Fault([CallerMemberName] string operation = null)
        {
            return new FaultException(operation + " is not served by the web-service stand-in.");
        }
    }
}
