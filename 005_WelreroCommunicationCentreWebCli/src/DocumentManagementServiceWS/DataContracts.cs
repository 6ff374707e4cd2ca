/*
 * Data contracts for three services. Document management has a dossier's party, a cookie, template
 * settings, string pairs and a document. Export has selection sets, selections and characteristic
 * details. Meetings have a meeting with its counts, distribution choices and test details. Each
 * service namespace has its own types even where names and members coincide, so values move
 * between services by copying members. Contract names, namespaces and property or DataMember names
 * are the wire names the serializer matches.
 */
namespace Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="Dossier", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Dossier {

        [DataMember]
        public System.Guid AssociatedPartyId { get; set; }
    }

    [DataContract(Name="Cookie", Namespace="http://schemas.datacontract.org/2004/07/System.Net")]
    public partial class Cookie {

        /// <summary>
        /// Name sets the wire names m_name and m_value, the field names System.Net.Cookie is
        /// serialized with, while the properties keep readable names. Elements of that cookie not
        /// declared here are skipped on reading.
        /// </summary>
        [DataMember(Name="m_name")]
        public string Name { get; set; }

        [DataMember(Name="m_value")]
        public string Value { get; set; }
    }

    [DataContract(Name="TemplateSettings", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class TemplateSettings {

        [DataMember]
        public string SiteName { get; set; }

        [DataMember]
        public string SiteDescription { get; set; }

        [DataMember]
        public string HeaderPath { get; set; }

        [DataMember]
        public string FooterPath { get; set; }

        [DataMember]
        public string BodyTemplatePath { get; set; }

        /// <summary>
        /// The margins are float, which is xs:float on the wire, so assigning a double needs a
        /// cast.
        /// </summary>
        [DataMember]
        public float LeftMargin { get; set; }

        [DataMember]
        public float RightMargin { get; set; }

        [DataMember]
        public float TopMargin { get; set; }

        [DataMember]
        public float BottomMargin { get; set; }
    }

    [DataContract(Name="KeyValuePairOfstringstring", Namespace="http://schemas.datacontract.org/2004/07/System.Collections.Generic")]
    public partial class KeyValuePairOfstringstring {

        /// <summary>
        /// Matches the contract the serializer gives KeyValuePair&lt;string, string&gt;. key and
        /// value stay lower case because those are its member names on the wire.
        /// </summary>
        [DataMember]
        public string key { get; set; }

        [DataMember]
        public string value { get; set; }
    }

    [DataContract(Name="Document", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Document {
    }
}
namespace Welrero.CommunicationCentre.WebClients.ExportServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="SelectionSet", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class SelectionSet {

        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    [DataContract(Name="Selection", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Selection {

        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract(Name="Administration", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Administration {

        /// <summary>
        /// Only Id, as in the other services' Administration types; copy the Id over from an
        /// administration of another service.
        /// </summary>
        [DataMember]
        public System.Guid Id { get; set; }
    }

    [DataContract(Name="CharacteristicDetail", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class CharacteristicDetail {

        /// <summary>
        /// All five characteristic members are strings, CharacteristicValuePeriod included, so
        /// reading a period as a date is left to the caller.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CharacteristicFullName { get; set; }

        [DataMember]
        public string CharacteristicGroupName { get; set; }

        [DataMember]
        public string CharacteristicType { get; set; }

        [DataMember]
        public string CharacteristicValuePeriod { get; set; }
    }
}
namespace Welrero.CommunicationCentre.WebClients.MeetingServiceWS {
    using System.Runtime.Serialization;

    [DataContract(Name="Meeting", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Meeting {

        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public System.Guid DistributionListId { get; set; }

        /// <summary>
        /// Not nullable, so a reply without a parent leaves Guid.Empty here.
        /// </summary>
        [DataMember]
        public System.Guid ParentMeetingId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public System.DateTime Date { get; set; }

        [DataMember]
        public System.DateTime StartTime { get; set; }

        [DataMember]
        public System.DateTime EndTime { get; set; }

        /// <summary>
        /// Unlike Date, StartTime and EndTime, the registration dates are nullable, so a meeting
        /// can be sent without them. Null goes on the wire as a nil element.
        /// </summary>
        [DataMember]
        public System.DateTime? StartDateRegistration { get; set; }

        [DataMember]
        public System.DateTime? EndDateRegistration { get; set; }

        [DataMember]
        public bool IsNormalMeeting { get; set; }

        /// <summary>
        /// The participant counts are plain ints, left at 0 when a reply omits them.
        /// </summary>
        [DataMember]
        public int NoOfCharacteristics { get; set; }

        [DataMember]
        public int NoOfParticipants { get; set; }

        [DataMember]
        public int NoOfRegisteredParticipants { get; set; }

        [DataMember]
        public int NoOfUnregisteredParticipants { get; set; }

        [DataMember]
        public int NoOfParticipantsInQueue { get; set; }

        [DataMember]
        public int NoOfParticipantsCandidatesInQueue { get; set; }
    }

    [DataContract(Name="Administration", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class Administration {

        [DataMember]
        public System.Guid Id { get; set; }
    }

    [DataContract(Name="MeetingDistributionChoices", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class MeetingDistributionChoices {

        /// <summary>
        /// Holds four of the members of DistributionServiceWS.DistributionChoices under the same
        /// names, but it is a separate type.
        /// </summary>
        [DataMember]
        public string DistributionKind { get; set; }

        [DataMember]
        public string SelectedView { get; set; }

        [DataMember]
        public string StoreLocation { get; set; }

        [DataMember]
        public System.Uri SubjectDossierSavePath { get; set; }
    }

    [DataContract(Name="TestDetail", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Integration")]
    public partial class TestDetail {

        /// <summary>
        /// Has the same members as DistributionServiceWS.TestDetail yet is a distinct type, so
        /// values must be copied member by member.
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public int MaxTestEmails { get; set; }
    }
}
