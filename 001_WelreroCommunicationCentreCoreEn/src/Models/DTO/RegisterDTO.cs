/*
 * Extends ProductDTO with a register's assessment-period settings, such as frequency, requirements
 * in advance, respite, pass score, score shortage and compensation limits, notification email text
 * and the end date of the first period.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class RegisterDTO : ProductDTO
    {
        public bool SynchronizeAssessmentPeriods { get; set; }
        public bool UseAssessmentPeriods { get; set; }
        public int AssessmentPeriodFrequency { get; set; }
        public int AssessmentPeriodRequirementsInAdvance { get; set; }
        public bool AllowAssessmentPeriodsRespite { get; set; }
        
        public string EmailNotificationSubject { get; set; }
        public string EmailNotificationText { get; set; }
        
        public decimal AssessmentPeriodPassScore { get; set; }
        public int MaximumScoreShortage { get; set; }
        public int MaximumCompensationScore { get; set; }
        public DateTime EndDateFirstPeriod { get; set; }
    }
}
