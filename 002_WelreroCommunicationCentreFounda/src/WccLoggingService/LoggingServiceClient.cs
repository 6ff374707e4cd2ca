namespace Welrero.CommunicationCentre.Foundation.WccLoggingService {
    
    
    /// <summary>
    /// The client of the logging service; the default constructor takes the endpoint named
    /// WccLoggingService.ILoggingService from the configuration.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LoggingServiceClient : System.ServiceModel.ClientBase<Welrero.CommunicationCentre.Foundation.WccLoggingService.ILoggingService>, Welrero.CommunicationCentre.Foundation.WccLoggingService.ILoggingService {
        
        public LoggingServiceClient() {
        }
        
        public bool LogException(System.DateTime datetime, string customer, string user, string source, string userAgent, string url, string userError, string errorException, string stacktrace) {
            return base.Channel.LogException(datetime, customer, user, source, userAgent, url, userError, errorException, stacktrace);
        }
    }
}
