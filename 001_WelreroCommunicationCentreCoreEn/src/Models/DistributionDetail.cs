/*
 * Holds the settings for one distribution run: the chosen lists, subject and channel, the SQL view
 * used, an optional selection, meeting and administration, invoice options, test-mode limits, and
 * flags for duplicate and blocked mailings. It has no constructor or collections, so every
 * reference starts null and every bool starts false.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a DistributionDetail
    /// </summary>
    [IgnoreInCodeCoverage]
    public class DistributionDetail: BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// DistributionLists, SubscriptionId and SelectedCommunicationChannel are plain strings,
        /// and this class does no parsing or checks on them.
        /// </summary>
        public string DistributionLists { get; set; }
        public string SubscriptionId { get; set; }
        public string Subject { get; set; }
        public string SelectedCommunicationChannel { get; set; }
        public string SqlView { get; set; }
        public Nullable<System.Guid> MeetingId { get; set; }
        public Nullable<bool> CreateDistribution { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public bool IsInvoiceDistribution { get; set; }
        public bool AttachInvoicePdf { get; set; }
        public Nullable<Guid> SelectionId { get; set; }
        public Nullable<Guid> AdministrationId { get; set; }
        public bool IgnoreDenyDuplicateMemberMailing { get; set; }
        public bool OverruleBlockMailing { get; set; }
        public bool Handled { get; set; }
        public bool ViewUsesCharacteristics { get; set; }
        public Nullable<DateTime> DateForFilteringCharacterictics { get; set; }
        public bool IsTestDistribution { get; set; }
        public string AddressForTestDistribution { get; set; }
        /// <summary>
        /// This value is nullable, so a test distribution may leave the limit unset; nothing in
        /// this class requires it when IsTestDistribution is true.
        /// </summary>
        public Nullable<int> MaximumNoOfMailsTestDistribution { get; set; }
        public string DistributionKind { get; set; }
        public bool MailAllMembersWithNoMailingAddress { get; set; }
        public string StoreLocation { get; set; }
        public string SubjectDossierSavePath { get; set; }

        public virtual Administration Administration { get; set; }
    }
}
