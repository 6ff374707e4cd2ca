/*
 * Transfers one assessment period: its current and original start and end dates, whether the
 * points requirement was met, payment receipts, requested and granted respite in months, a status
 * string and score figures.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class AssessmentPeriodDTO : BusinessObjectDTO, ITransientBusinessObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        [DisplayName("Gemaakt door")]
        public string CreatedById { get; set; }

        [DisplayName("Gewijzigd door")]
        public string ModifiedById { get; set; }
        
        [DisplayName("Gemaakt op")]
        public DateTime CreatedOn { get; set; }

        [DisplayName("Gewijzigd op")]
        public DateTime LastModifiedOn { get; set; }

        public string Description { get; set; }
        public int? Number { get; set; }

        /// <summary>
        /// Each met or received flag here has its own nullable date; the DTO stores them
        /// independently, so neither one implies the other.
        /// </summary>
        public bool PointsRequirementMet { get; set; }

        public DateTime? PointsRequirementMetDate { get; set; }

        /// <summary>
        /// Held apart from StartDate and EndDate, so the original and the current bounds can be
        /// sent together.
        /// </summary>
        public DateTime? OriginalEndDate { get; set; }

        public DateTime? OriginalStartDate { get; set; }

        public bool RequestedRespitePaymentReceived { get; set; }

        public DateTime? RequestedRespitePaymentDate { get; set; }

        public bool PeriodicalAssessmentPaymentReceived { get; set; }

        public DateTime? PeriodicalAssessmentPaymentDate { get; set; }

        /// <summary>
        /// Requested and granted respite are separate nullable month counts; null means no value
        /// was given, which differs from zero.
        /// </summary>
        public int? RequestedRespiteInMonths { get; set; }

        public int? RespiteInMonths { get; set; }

        public string AssessmentPeriodStatus { get; set; }
        
        public decimal? CompensationScore { get; set; }

        public decimal? ScoreShortage { get; set; }
    }
}
