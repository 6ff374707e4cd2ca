/*
 * Register is a Product subtype with assessment-period settings, notification email text and score
 * limits, and it owns its characteristics and subscriptions.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class Register : Product
    {
        /// <summary>
        /// The collections start empty rather than null, so callers can add to them directly.
        /// </summary>
        public Register()
        {
            this.RegisterCharacteristics = new HashSet<RegisterCharacteristic>();
            this.RegisterSubscriptions = new HashSet<RegisterSubscription>();
        }
        public bool AllowAssessmentPeriodsRespite { get; set; }
        /// <summary>
        /// The frequency and the advance requirement are nullable, so an unset value reads as null,
        /// not zero.
        /// </summary>
        public Nullable<int> AssessmentPeriodFrequency { get; set; }
        public Nullable<int> AssessmentPeriodRequirementsInAdvance { get; set; }
        public string RegisterType { get; set; }
        public bool SynchronizeAssessmentPeriods { get; set; }
        public bool UseAssessmentPeriods { get; set; }
        public string EmailNotificationText { get; set; }
        /// <summary>
        /// Nullable decimal pass score, where null is distinct from 0.
        /// </summary>
        public Nullable<decimal> AssessmentPeriodPassScore { get; set; }
        public string EmailNotificationSubject { get; set; }
        public Nullable<int> MaximumScoreShortage { get; set; }
        public Nullable<int> MaximumCompensationScore { get; set; }
        public Nullable<System.DateTime> EndDateFirstPeriod { get; set; }
        public virtual ICollection<RegisterCharacteristic> RegisterCharacteristics { get; set; }
        public virtual ICollection<RegisterSubscription> RegisterSubscriptions { get; set; }
    }
}
