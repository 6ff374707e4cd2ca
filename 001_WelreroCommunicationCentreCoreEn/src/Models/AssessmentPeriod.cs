/*
 * Records one numbered assessment period of a register subscription: its current and original
 * dates, whether the points requirement and payments were met, requested and granted respite, and
 * scores. It also links the characteristic values and assigned statuses recorded for the period.
 * Unlike most models here it has no base class, no interfaces and no ToString override. The
 * constructor starts both collections empty.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class AssessmentPeriod 
    {
        public AssessmentPeriod()
        {
            this.CharacteristicValues = new HashSet<CharacteristicValue>();
            this.AssignedStatus = new HashSet<AssignedStatus>();
        }
    
        public System.Guid Id { get; set; }
        public System.Guid RegisterSubscriptionId { get; set; }
        public Nullable<int> Number { get; set; }
        /// <summary>
        /// Each boolean flag here sits beside a nullable date. The class does not tie the two
        /// together, so a flag can be true while its date is null.
        /// </summary>
        public bool PointsRequirementMet { get; set; }
        public Nullable<System.DateTime> PointsRequirementMetDate { get; set; }
        /// <summary>
        /// The original dates are separate fields from StartDate and EndDate, so changing one pair
        /// leaves the other unchanged.
        /// </summary>
        public Nullable<System.DateTime> OriginalEndDate { get; set; }
        public Nullable<System.DateTime> OriginalStartDate { get; set; }
        public bool RequestedRespitePaymentReceived { get; set; }
        public Nullable<System.DateTime> RequestedRespitePaymentDate { get; set; }
        public bool PeriodicalAssessmentPaymentReceived { get; set; }
        public Nullable<System.DateTime> PeriodicalAssessmentPaymentDate { get; set; }
        /// <summary>
        /// The requested and granted respite are separate nullable month counts, and neither one is
        /// derived from the other here.
        /// </summary>
        public Nullable<int> RequestedRespiteInMonths { get; set; }
        public Nullable<int> RespiteInMonths { get; set; }
        public string AssessmentPeriodStatus { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        /// <summary>
        /// Both scores are nullable decimals, so null means no value rather than zero.
        /// </summary>
        public Nullable<decimal> CompensationScore { get; set; }
        public Nullable<decimal> ScoreShortage { get; set; }
    
        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; }
        public virtual RegisterSubscription RegisterSubscription { get; set; }
        public virtual ICollection<AssignedStatus> AssignedStatus { get; set; }
    }
}
