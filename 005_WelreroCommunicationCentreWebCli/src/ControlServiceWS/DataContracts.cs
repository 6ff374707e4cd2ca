namespace Welrero.CommunicationCentre.WebClients.ControlServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="Response", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Response {
    }

    [DataContract(Name="NameAndAddress", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class NameAndAddress {
    }
}
