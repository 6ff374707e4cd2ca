/*
 * Holds the fields shared by the party subtypes shown here: Person, Organization, Group,
 * GroupMembership and Participant. These cover a Guid key, validity dates, numbering and external
 * ids, login and security strings, banking details, audit stamps and many related collections. The
 * constructor creates every collection as an empty HashSet, and because subclass constructors run
 * it first, each subtype instance starts with non-null collections. Party itself does not override
 * ToString, so subtype fallbacks to base.ToString() reach whatever BaseEntity provides.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// Party is an abstract entity Person or Organization.  
    /// </summary>
    public class Party : BaseEntity, ITransientBusinessObject, IBusinessObject, IAlphanumericIdentifiers, ICharacteristicValueHolder, IMainObject
    {

        /// <summary>
        /// All eighteen collection properties are created here. One becomes null only if code later
        /// assigns null to it.
        /// </summary>
        public Party()
        {
            Addresses = new HashSet<Address>();
            Administrations = new HashSet<Administration>();
            CharacteristicValues = new HashSet<CharacteristicValue>();
            ExternalSupplierParties = new HashSet<ExternalSupplierParty>();
            AlternateDebtorContracts = new HashSet<Contract>();
            Contracts = new HashSet<Contract>();
            ContactPartyContractDetails = new HashSet<ContractDetail>();
            ContractDetails = new HashSet<ContractDetail>();
            OrganizationPartyMeetings = new HashSet<Meeting>();
            Classifications = new HashSet<BusinessObjectClassification>();
            FlexObjects = new HashSet<FlexObject>();
            GroupMemberships = new HashSet<GroupMembership>();
            Distributions = new HashSet<Distribution>();
            DistributionListMembers = new HashSet<DistributionListMember>();
            PartyVerifiers = new HashSet<PartyVerifier>();
            Messages = new HashSet<Message>();
            MessagesSent = new HashSet<Message>();
            Dossiers = new HashSet<Dossier>();
        }
        /// <summary>
        /// Non-nullable, so a party that has not been given a key reads as Guid.Empty rather than
        /// null.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// StartDate and EndDate are nullable, so either end of the validity period may be left
        /// open.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string FlexElements { get; set; }

        public int? Number { get; set; }

        public string ExternalId { get; set; }

        public string SecurityDescriptor { get; set; }

        public string SecurityIdentifier { get; set; }

        /// <summary>
        /// Null when no image is stored.
        /// </summary>
        public byte[] Image { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string Description { get; set; }

        public string BankAccountNumber { get; set; }

        public string CreatedById { get; set; }

        public string ModifiedById { get; set; }

        /// <summary>
        /// CreatedOn and LastModifiedOn are non-nullable and read as DateTime.MinValue until set,
        /// while UpdatedOn and UpdatedById further down are nullable.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string ObjectName { get; set; }

        public bool BlockMailing { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Matches the TariffGroup navigation below, and TariffGroup.Parties lists parties of this
        /// type.
        /// </summary>
        public Guid? TariffGroupId { get; set; }

        public string SortName { get; set; }

        /// <summary>
        /// A single verifier id sits alongside the PartyVerifiers collection, and each
        /// PartyVerifier points back through its own PartyId.
        /// </summary>
        public Guid? PartyVerifierId { get; set; }

        public string IBAN { get; set; }

        public string BIC { get; set; }

        public bool AnonymousCreated { get; set; }

        public string SwiftCode { get; set; }

        public string AuthorizationAttribute { get; set; }

        public string AuthorizationType { get; set; }

        public DateTime? SepaStartDate { get; set; }

        public string InvoiceEmailAddress { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public string UpdatedById { get; set; }

        public virtual ICollection<Address> Addresses { get; set; }

        public virtual ICollection<Administration> Administrations { get; set; }

        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; }

        public virtual ICollection<ExternalSupplierParty> ExternalSupplierParties { get; set; }

        /// <summary>
        /// AlternateDebtorContracts and Contracts share the Contract type but are two separate
        /// collections.
        /// </summary>
        public virtual ICollection<Contract> AlternateDebtorContracts { get; set; }

        public virtual ICollection<Contract> Contracts { get; set; }

        public virtual ICollection<ContractDetail> ContactPartyContractDetails { get; set; }

        public virtual ICollection<ContractDetail> ContractDetails { get; set; }

        public virtual ICollection<Meeting> OrganizationPartyMeetings { get; set; }

        public virtual TariffGroup TariffGroup { get; set; }

        public virtual ICollection<BusinessObjectClassification> Classifications { get; set; }

        public virtual ICollection<FlexObject> FlexObjects { get; set; }

        public virtual ICollection<GroupMembership> GroupMemberships { get; set; }

        public virtual ICollection<Distribution> Distributions { get; set; }

        public virtual ICollection<DistributionListMember> DistributionListMembers { get; set; }

        public virtual ICollection<PartyVerifier> PartyVerifiers { get; set; }

        /// <summary>
        /// Messages and MessagesSent are likewise two separate collections of the same type.
        /// </summary>
        public virtual ICollection<Message> Messages { get; set; }

        public virtual ICollection<Message> MessagesSent { get; set; }

        public virtual ICollection<Dossier> Dossiers { get; set; }
    }
}
