namespace Welrero.CommunicationCentre.Foundation.WccLoggingService {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WccLoggingService.ILoggingService")]
    public interface ILoggingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILoggingService/LogException", ReplyAction="http://tempuri.org/ILoggingService/LogExceptionResponse")]
        bool LogException(System.DateTime datetime, string customer, string user, string source, 
                    string userAgent, string url, string userError, string errorException, 
                    string stacktrace);
    }
}
