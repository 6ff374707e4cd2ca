/*
 * Holds a distribution list with its members, selections, distributions and meetings, plus an
 * optional single Meeting and administration. Lists can nest: Children and Parents hold
 * DistributionListRelation rows, so a list can have more than one parent and more than one child.
 * All six collections start empty in the constructor.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a DistributionList
    /// </summary>
    [IgnoreInCodeCoverage]
    public class DistributionList : BaseEntity, IBusinessObject
    {
        public DistributionList() {
            Distributions = new HashSet<Distribution>();
            DistributionListMembers = new HashSet<DistributionListMember>();
            Meetings = new HashSet<Meeting>();
            // A relation row names both a child list and a parent list. Adding it to this list's
            // Children does not add it to the other list's Parents.
            Children = new HashSet<DistributionListRelation>();
            Parents = new HashSet<DistributionListRelation>();
            DistributionListSelections = new HashSet<DistributionListSelection>();
        }
    
        public System.Guid Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// CreatedBy is a nullable Guid kept apart from the string CreatedById; the two are
        /// separate fields.
        /// </summary>
        public Nullable<System.Guid> CreatedBy { get; set; }
        public Nullable<bool> IsPersonal { get; set; }
        public Nullable<bool> SyncWithExchange { get; set; }
        public string ExternalId { get; set; }
        public string DistributionListType { get; set; }
        public string DistributionContentType { get; set; }
        public Nullable<System.DateTime> CreationDate { get; set; }
        public Nullable<System.DateTime> LastUpdated { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        /// <summary>
        /// MeetingId and Meeting are single members, separate from the Meetings collection, and
        /// nothing here keeps them consistent.
        /// </summary>
        public Nullable<System.Guid> MeetingId { get; set; }
        public Nullable<System.Guid> AdministrationId { get; set; }
        public bool UsedForInvoice { get; set; }
        public Nullable<bool> Locked { get; set; }
        public string Progress { get; set; }
        public bool DenyDuplicateMemberMailing { get; set; }
        public bool IncludeInBatch { get; set; }
        /// <summary>
        /// SqlQuery is stored as text only; it is not run or checked here.
        /// </summary>
        public string SqlQuery { get; set; }

        public virtual Administration Administration { get; set; }
        public virtual ICollection<Distribution> Distributions { get; set; }
        public virtual ICollection<DistributionListMember> DistributionListMembers { get; set; }
        public virtual ICollection<Meeting> Meetings { get; set; }
        public virtual ICollection<DistributionListRelation> Children { get; set; }
        public virtual ICollection<DistributionListRelation> Parents { get; set; }
        public virtual ICollection<DistributionListSelection> DistributionListSelections { get; set; }
        public virtual Meeting Meeting { get; set; }
    }
}
