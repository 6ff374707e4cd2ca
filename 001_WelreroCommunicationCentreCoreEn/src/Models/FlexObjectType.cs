/*
 * Names a kind of FlexObject, lists the objects of that kind, and stores an ImageType string with
 * the usual audit fields.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;


    public partial class FlexObjectType : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public string ImageType { get; set; }

        public virtual ICollection<FlexObject> FlexObjects { get; set; }

        /// <summary>
        /// Returns Name directly, so a null Name gives a null string.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// FlexObjects starts empty so a new type can collect objects at once.
        /// </summary>
        public FlexObjectType()
        {
            this.FlexObjects = new HashSet<FlexObject>();

        }
    }
}
