/*
 * Holds a named, ordered group of characteristic definitions, with audit fields and display flags,
 * and gives a display text taken from its name. The constructor starts the definitions collection
 * empty, so callers can add to it before anything else sets it.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CharacteristicGroup : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// The collection starts as an empty HashSet, so adding the same definition instance twice
        /// keeps only one copy.
        /// </summary>
        public CharacteristicGroup() {
            CharacteristicDefinitions = new HashSet<CharacteristicDefinition>();
        }
    
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public bool SelfService { get; set; }
        public string CharacteristicValuePeriod { get; set; }
        public string ProductUse { get; set; }
        public bool? DisplayAsQuestionList { get; set; }
    
        public virtual ICollection<CharacteristicDefinition> CharacteristicDefinitions { get; set; }

        public override string ToString()
        {
            // IsNullOrEmpty treats an empty Name like a null one, so both fall back to the base
            // class text.
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
