/*
 * Links a status to a register subscription, an assessment period or both, since each link is an
 * optional id, with an optional reason, a note, validity dates and audit fields.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class AssignedStatusDTO : BusinessObjectDTO, ITransientBusinessObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// DisplayName gives these audit properties a display label for UI and metadata readers in
        /// place of the property name.
        /// </summary>
        [DisplayName("Gemaakt door")]
        public string CreatedById { get; set; }

        [DisplayName("Gewijzigd door")]
        public string ModifiedById { get; set; }
        
        [DisplayName("Gemaakt op")]
        public DateTime CreatedOn { get; set; }

        [DisplayName("Gewijzigd op")]
        public DateTime LastModifiedOn { get; set; }

        public string Description { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Status can carry the full StatusDTO next to this bare id.
        /// </summary>
        public Guid StatusId { get; set; }
        
        public Guid? ReasonId { get; set; }

        public Guid? RegisterSubscriptionId { get; set; }
        public Guid? AssessmentPeriodId { get; set; }

        public StatusDTO Status { get; set; }
    }
}
