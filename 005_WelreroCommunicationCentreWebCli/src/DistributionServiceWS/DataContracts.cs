/*
 * Data contracts that the distribution service exchanges: a distribution list, the choices a
 * distribution runs with, test-mail details, one party's result, a message and job information.
 * Each DataContract Name and Namespace, and each property name, is what the DataContractSerializer
 * matches on the wire, so renaming any of them breaks the exchange unless the service changes too.
 * No member sets Order, so the serializer writes them alphabetically, whatever their order here.
 */
namespace Welrero.CommunicationCentre.WebClients.DistributionServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="DistributionList", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class DistributionList {

        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool DenyDuplicateMemberMailing { get; set; }

        /// <summary>
        /// Not nullable. When a reply lacks this element the property keeps default(DateTime),
        /// which is DateTime.MinValue, since the serializer does not run constructors.
        /// </summary>
        [DataMember]
        public System.DateTime LastUpdated { get; set; }

        [DataMember]
        public System.Guid MeetingId { get; set; }

        [DataMember]
        public System.DateTime StartDate { get; set; }

        [DataMember]
        public bool UsedForInvoice { get; set; }
    }

    [DataContract(Name="Administration", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Administration {

        /// <summary>
        /// This Administration carries only Id and is a different type from
        /// CoreServiceWS.Administration. To pass an administration from the core service, copy its
        /// Id into a new instance of this type.
        /// </summary>
        [DataMember]
        public System.Guid Id { get; set; }
    }

    [DataContract(Name="DistributionChoices", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class DistributionChoices {

        [DataMember]
        public bool CreateDistribution { get; set; }

        [DataMember]
        public bool IgnoreDenyDuplicateMemberMailing { get; set; }

        [DataMember]
        public bool IsInvoiceDistribution { get; set; }

        [DataMember]
        public bool IsMeetingDistribution { get; set; }

        [DataMember]
        public bool MailAllMembersWithNoMailingAddress { get; set; }

        [DataMember]
        public bool OverruleBlockMailing { get; set; }

        [DataMember]
        public bool ViewUsesCharacteristics { get; set; }

        [DataMember]
        public string DistributionKind { get; set; }

        [DataMember]
        public string SelectedView { get; set; }

        [DataMember]
        public string SenderDisplayName { get; set; }

        [DataMember]
        public string StoreLocation { get; set; }

        /// <summary>
        /// This is the one nullable date in these choices, and null goes on the wire as a nil
        /// element. The property name is the wire name and is kept exactly as written.
        /// </summary>
        [DataMember]
        public System.DateTime? SelectedDateForFilteringCharacterictics { get; set; }

        [DataMember]
        public System.Uri SubjectDossierSavePath { get; set; }
    }

    [DataContract(Name="TestDetail", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class TestDetail {

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public int MaxTestEmails { get; set; }
    }

    [DataContract(Name="IndividualDistribution", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class IndividualDistribution {

        [DataMember]
        public System.Guid PartyId { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string ErrorString { get; set; }

        [DataMember]
        public System.Uri MessageFileUri { get; set; }
    }

    [DataContract(Name="Message", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Message {

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public string SenderEmailAddress { get; set; }
    }

    [DataContract(Name="SpJobInformation", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class SpJobInformation {
    }
}
