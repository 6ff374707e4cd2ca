/*
 * Describes a characteristic that can be recorded: its type, default, mandatory and requirement
 * flags, display options, optional accounting keys, choice list and recorded values. Definitions
 * link to each other: DependantFromCharacteristic and DependantCharacteristics form a
 * self-reference on nullable DependantCharacteristicId. The constructor starts all four
 * collections empty. CharacteristicGroup, DependantFromCharacteristic and RegisterCharacteristic
 * stay null until set or loaded.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CharacteristicDefinition : BaseEntity, IBusinessObject
    {
        public CharacteristicDefinition()
        {
            this.CharacteristicChoiceDefinitions = new HashSet<CharacteristicChoiceDefinition>();
            this.CharacteristicValues = new HashSet<CharacteristicValue>();
            this.DependantCharacteristics = new HashSet<CharacteristicDefinition>();
            this.TariffRules = new HashSet<TariffRule>();
        }
    
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// CharacteristicType and DefaultValue are plain strings, so a default is stored as text
        /// whatever the characteristic type is.
        /// </summary>
        public string CharacteristicType { get; set; }
        public string DefaultValue { get; set; }
        public bool IsMandatory { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public Nullable<int> Order { get; set; }
        /// <summary>
        /// These accounting keys are bare nullable Guids with no navigation in this class.
        /// </summary>
        public Nullable<System.Guid> LedgerAccountId { get; set; }
        public Nullable<System.Guid> CostCenterId { get; set; }
        public Nullable<System.Guid> CostCarrierId { get; set; }
        public Nullable<System.Guid> ProjectCodeId { get; set; }
        public Nullable<System.Guid> VatCodeId { get; set; }
        /// <summary>
        /// Null means this definition depends on no other one.
        /// </summary>
        public Nullable<System.Guid> DependantCharacteristicId { get; set; }
        public Nullable<System.Guid> CharacteristicGroupId { get; set; }
        public bool IsRequirement { get; set; }
        public string GraphicalRepresentation { get; set; }
        public bool ShowOnNegativeRequirementResult { get; set; }
        public bool MultipleValues { get; set; }
        /// <summary>
        /// All count limits are nullable, so null means no limit is stored.
        /// </summary>
        public Nullable<int> MimimumValueCount { get; set; }
        public Nullable<int> MaximumOccurencesCount { get; set; }
        /// <summary>
        /// A non-nullable int, unlike the counts around it, so a new instance starts at 0 rather
        /// than null.
        /// </summary>
        public int ChoicePresentationChangeThreshold { get; set; }
        public bool ShowCheckBoxListInPopup { get; set; }
        public bool MultipleCheckBoxListValues { get; set; }
    
        public virtual ICollection<CharacteristicChoiceDefinition> CharacteristicChoiceDefinitions { get; set; }
        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; }
        public virtual CharacteristicGroup CharacteristicGroup { get; set; }
        public virtual ICollection<CharacteristicDefinition> DependantCharacteristics { get; set; }
        public virtual CharacteristicDefinition DependantFromCharacteristic { get; set; }
        public virtual ICollection<TariffRule> TariffRules { get; set; }
        public virtual RegisterCharacteristic RegisterCharacteristic { get; set; }

        /// <summary>
        /// Falls back to BaseEntity's ToString when Name is null or empty.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }
    }
}
