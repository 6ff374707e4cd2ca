/*
 * ContractDetail subtype tying a subscription to one Register, with payment request state, the
 * membership card shipment date, assessment periods and assigned statuses.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class RegisterSubscription : ContractDetail
    {
        /// <summary>
        /// Starts both collections empty so they are never null on a new instance.
        /// </summary>
        public RegisterSubscription()
        {
            this.AssessmentPeriods = new HashSet<AssessmentPeriod>();
            this.AssignedStatus = new HashSet<AssignedStatus>();
        }
        public bool RequestPaymentReceived { get; set; }
        public Nullable<System.DateTime> RequestPaymentDate { get; set; }
        public System.Guid RegisterId { get; set; }
        public Nullable<System.DateTime> ShipmentDateMembershipCard { get; set; }

        public virtual Register Register { get; set; }
        public virtual ICollection<AssessmentPeriod> AssessmentPeriods { get; set; }
        public virtual ICollection<AssignedStatus> AssignedStatus { get; set; }
    }
}
