/*
 * This is the Administration the core service returns: its Id, Name and SubjectDossierUri. The
 * contract name, the namespace and the property names are what the serializer matches, so renaming
 * any of them breaks replies.
 */
namespace Welrero.CommunicationCentre.WebClients.CoreServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="Administration", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Administration {

        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SubjectDossierUri { get; set; }
    }
}
