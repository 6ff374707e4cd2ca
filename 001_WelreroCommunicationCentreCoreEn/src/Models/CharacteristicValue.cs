/*
 * Holds one recorded value of a characteristic, with an optional value date, the year and period
 * it applies to, and optional links to a meeting, project, party, assessment period, contract
 * detail or flex object. Each id field and the matching reference property are separate members,
 * and setting one does not change the other.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CharacteristicValue : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string ActualValue { get; set; }
        public Nullable<System.DateTime> ValueDate { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public Guid CharacteristicDefinitionId { get; set; }
        public Guid? MeetingId { get; set; }
        public Guid? ProjectId { get; set; }
    
        public Guid? PartyId { get; set; }
        public Guid? AssessmentPeriodId { get; set; }
        public Guid? ContractDetailId { get; set; }
        public int Year { get; set; }
        public int Period { get; set; }
        public Guid? FlexObjectId { get; set; }

        public virtual CharacteristicDefinition Definition { get; set; }
        public virtual Party Party { get; set; }
        public virtual ContractDetail ContractDetail { get; set; }
        public virtual Meeting Meeting { get; set; }
        public virtual FlexObject FlexObject { get; set; }
        public virtual AssessmentPeriod AssessmentPeriod { get; set; }

        public override string ToString()
        {
            // Returns ActualValue with no fallback, so the display text is whatever that string
            // holds, including null.
            return ActualValue;
        }
    }
}
