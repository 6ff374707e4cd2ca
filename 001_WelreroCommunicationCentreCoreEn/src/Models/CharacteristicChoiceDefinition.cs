/*
 * Defines one selectable value of a characteristic, attached to it through
 * CharacteristicDefinitionId and the Definition navigation. It also holds an optional display
 * order and an optional cap on how often the value may occur.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CharacteristicChoiceDefinition : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Value { get; set; }
        public System.Guid CharacteristicDefinitionId { get; set; }
        public Nullable<int> MaximumOccurencesCount { get; set; }
        public Nullable<int> Order { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
    
        public virtual CharacteristicDefinition Definition { get; set; }

        public override string ToString()
        {
            // Shows Value, or BaseEntity's ToString when Value is null or empty.
            return string.IsNullOrEmpty(Value) ? base.ToString() : Value;
        }
    }
}
