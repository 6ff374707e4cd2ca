/*
 * Holds one member of a distribution list: the party, the channel, its status and storage
 * location, an optional invoice, a custom e-mail address and mailing address, the e-mail and
 * mailing addresses it is to be sent to, and an optional parent member.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a DistributionListMember
    /// </summary>
    [IgnoreInCodeCoverage]
    public class DistributionListMember: BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Description { get; set; }
        public string StoreLocation { get; set; }
        public string DistributionListMemberStatus { get; set; }
        public Nullable<System.Guid> DistributionListId { get; set; }
        public Nullable<System.Guid> PartyId { get; set; }
        public Nullable<System.Guid> CommunicationChannelId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public Nullable<System.Guid> InvoiceId { get; set; }
        public Nullable<System.Guid> EmailCustomAddressId { get; set; }
        public Nullable<System.Guid> MailingCustomAddressId { get; set; }
        /// <summary>
        /// The id properties end in ToSentId while the references end in ToSend. They are separate
        /// members, and nothing here ties them together.
        /// </summary>
        public Guid? EmailAddressToSentId { get; set; }
        public Guid? MailingAddressToSentId { get; set; }
        /// <summary>
        /// ParentListMemberId is only a Guid; there is no reference property for the parent member.
        /// </summary>
        public Nullable<System.Guid> ParentListMemberId { get; set; }

        public virtual Address EmailAddressToSend { get; set; }
        public virtual Address EmailCustomAddress { get; set; }
        public virtual Address MailingAddressToSend { get; set; }
        public virtual Address MailingCustomAddress { get; set; }
        public virtual DistributionList DistributionList { get; set; }
        public virtual Invoice Invoice { get; set; }
        public virtual Party Party { get; set; }
    }
}
