/*
 * A flexibly typed business object: FlexObjectTypeId and FlexObjectType give its kind, and it
 * carries classifications, characteristic values, parties and images as collections, which the
 * constructor creates empty.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;


    public partial class FlexObject : BaseEntity, IBusinessObject, ICharacteristicValueHolder
    {
        public System.Guid Id { get; set; }
        public Guid FlexObjectTypeId { get; set; }
        public string Name { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string Description { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }

        public virtual ICollection<BusinessObjectClassification> Classifications { get; set; }
        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; }
        public virtual ICollection<Party> Parties { get; set; }
        public virtual FlexObjectType FlexObjectType { get; set; }
        public virtual ICollection<Image> Images { get; set; }

        /// <summary>
        /// Returns Name as is, so a nameless object yields null rather than a fallback text, unlike
        /// the models that test with IsNullOrEmpty.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Each navigation collection starts as an empty HashSet, so a new object has no null
        /// collections until a setter replaces one.
        /// </summary>
        public FlexObject()
        {
            this.Classifications = new HashSet<BusinessObjectClassification>();
            this.CharacteristicValues = new HashSet<CharacteristicValue>();
            this.Parties = new HashSet<Party>();
            this.Images = new HashSet<Image>();
        }
    }
}
