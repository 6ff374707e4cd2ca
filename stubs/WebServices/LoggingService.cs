// Stand-in for the product's logging web service: keeps each error it is sent in the Store.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.WccLoggingService;

namespace WebServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class LoggingService : ILoggingService
    {
        private readonly Store store;

        internal LoggingService(Store store)
        {
            this.store = store;
        }

        public bool LogException(DateTime datetime, string customer, string user, string source, string userAgent, string url, string userError, string errorException, string stacktrace)
        {
            store.LogError(source, user, userError);
            return true;
        }
    }
}
