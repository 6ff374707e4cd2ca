/*
 * Assigns a Status to a register subscription, an assessment period, or both, with an optional
 * Reason, a note and a validity window. Only StatusId is required. Both owner keys are nullable,
 * so the class itself does not force either one to be set.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class AssignedStatus 
    {
        public System.Guid Id { get; set; }
        public string Note { get; set; }
        public System.Guid StatusId { get; set; }
        public Nullable<System.Guid> ReasonId { get; set; }
        public Nullable<System.Guid> RegisterSubscriptionId { get; set; }
        public Nullable<System.Guid> AssessmentPeriodId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null StartDate or EndDate leaves that end of the window unset.
        /// </summary>
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
    
        public virtual AssessmentPeriod AssessmentPeriod { get; set; }
        public virtual Reason Reason { get; set; }
        public virtual RegisterSubscription RegisterSubscription { get; set; }
        public virtual Status Status { get; set; }
    }
}
