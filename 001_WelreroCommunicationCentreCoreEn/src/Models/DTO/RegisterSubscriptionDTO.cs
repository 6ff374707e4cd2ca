/*
 * Extends ContractDetailDTO with a register subscription's payment, membership-card, score and
 * quality-registration fields, plus the employer, its assigned status and the linked register,
 * period and contract objects.
 */
using System;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class RegisterSubscriptionDTO : ContractDetailDTO
    {
        public bool RequestPaymentReceived { get; set; }
        
        public DateTime RequestPaymentDate { get; set; }
        
        public DateTime ShipmentDateMembershipCard { get; set; }
        
        public decimal AchievedScore { get; set; }
        
        public Guid RegisterId { get; set; }
        
		public string RegisterName { get; set; }
        
        public DateTime? QualityRegisteredThrough { get; set; }

        public OrganizationDTO Employer { get; set; }

        /// <summary>
        /// JsonIgnore keeps this, Register and the overridden Contract out of JSON in both
        /// directions; Employer and AssignedStatus are still serialized.
        /// </summary>
        [JsonIgnore]
        public AssessmentPeriodDTO AssessmentPeriod { get; set; }

        public AssignedStatusDTO AssignedStatus { get; set; }

        [JsonIgnore]
        public RegisterDTO Register { get; set; }

        [JsonIgnore]
        public override ContractDTO Contract { get; set; }
    }
}
