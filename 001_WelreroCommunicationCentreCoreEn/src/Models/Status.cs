/*
 * Status entity, optionally tied to an Administration and a validity window, with invoice
 * description and BillKind text, and linked to memberships, to reasons through StatusReason, and
 * to AssignedStatus rows.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class Status
    {
        /// <summary>
        /// Empty HashSets keep the three navigation collections non-null on a new instance.
        /// </summary>
        public Status()
        {
            this.Memberships = new HashSet<Membership>();
            this.StatusReasons = new HashSet<StatusReason>();
            this.AssignedStatus = new HashSet<AssignedStatus>();
        }
        public System.Guid Id { get; set; }
        public string InvoiceDescription { get; set; }
        public string Name { get; set; }
        public string StatusType { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Null when the status is not bound to an administration.
        /// </summary>
        public Guid? AdministrationId { get; set; }
        public string BillKind { get; set; }
        public virtual Administration Administration { get; set; }
        public virtual ICollection<Membership> Memberships { get; set; }
        /// <summary>
        /// The many-to-many link with Reason runs through the StatusReason join entity.
        /// </summary>
        public virtual ICollection<StatusReason> StatusReasons { get; set; }
        public virtual ICollection<AssignedStatus> AssignedStatus { get; set; }
    }
}
