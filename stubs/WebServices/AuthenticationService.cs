// Stand-in for the portal's authentication service: only the login window (WPF) reaches it, so no
// operation is served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.AuthenticationServiceWS;

namespace WebServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class AuthenticationServiceStandIn : AuthenticationService
    {

        public bool ValidateUser(string username, string password, string customCredential) => throw NotServed.Fault();

        public bool Login(string username, string password, string customCredential, bool isPersistent) => throw NotServed.Fault();
    }
}
