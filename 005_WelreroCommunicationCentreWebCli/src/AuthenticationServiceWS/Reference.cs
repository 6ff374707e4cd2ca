/*
 * Service contract of the authentication service, which AuthenticationServiceClient opens a
 * channel of. Each Action names the SOAP message of its operation and must match what the service
 * expects.
 */
namespace Welrero.CommunicationCentre.WebClients.AuthenticationServiceWS {
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://asp.net/ApplicationServices/v200", ConfigurationName="AuthenticationServiceWS.AuthenticationService")]
    public interface AuthenticationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://asp.net/ApplicationServices/v200/AuthenticationService/ValidateUser", ReplyAction="http://asp.net/ApplicationServices/v200/AuthenticationService/ValidateUserResponse")]
        bool ValidateUser(string username, string password, string customCredential);
        
        /// <summary>
        /// Login, unlike ValidateUser, signs the user in. isPersistent asks for a login that
        /// outlives the browser session.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://asp.net/ApplicationServices/v200/AuthenticationService/Login", ReplyAction="http://asp.net/ApplicationServices/v200/AuthenticationService/LoginResponse")]
        bool Login(string username, string password, string customCredential, bool isPersistent);
    }
}
