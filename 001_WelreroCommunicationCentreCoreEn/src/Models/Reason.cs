/*
 * Reason entity, optionally bound to an Administration and a StartDate/EndDate window, and linked
 * to contract details, to statuses through StatusReason, and to AssignedStatus rows.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class Reason
    {
        /// <summary>
        /// Creates empty HashSets so the navigation collections are never null on a new instance
        /// and items can be added before the entity is saved.
        /// </summary>
        public Reason()
        {
            this.RegistrationContractDetails = new HashSet<ContractDetail>();
            this.SignOutContractDetails = new HashSet<ContractDetail>();
            this.StatusReasons = new HashSet<StatusReason>();
            this.AssignedStatus = new HashSet<AssignedStatus>();
        }

        public System.Guid Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string ReasonType { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string ExternalId { get; set; }
        /// <summary>
        /// Null when the reason is not tied to an administration.
        /// </summary>
        public System.Guid? AdministrationId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public virtual Administration Administration { get; set; }
        /// <summary>
        /// Registration reasons and sign-out reasons are two separate relationships to
        /// ContractDetail, each with its own collection.
        /// </summary>
        public virtual ICollection<ContractDetail> RegistrationContractDetails { get; set; }
        public virtual ICollection<ContractDetail> SignOutContractDetails { get; set; }
        public virtual ICollection<StatusReason> StatusReasons { get; set; }
        public virtual ICollection<AssignedStatus> AssignedStatus { get; set; }
    }
}
