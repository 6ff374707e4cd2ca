/*
 * Describes an external system by name and audit fields, with the administrations that belong to
 * it, and gives a readable label through ToString.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class ExternalSystem : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string SortName { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }

        public virtual ICollection<Administration> Administrations { get; set; }

        /// <summary>
        /// Starts Administrations as an empty HashSet so callers can add to it at once without a
        /// null check.
        /// </summary>
        public ExternalSystem()
        {
            this.Administrations = new HashSet<Administration>();
        }

        /// <summary>
        /// Uses Name when it is not null or empty; otherwise it uses the runtime type name from
        /// object's ToString.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.Name))
            {
                result = this.Name;
            }
            else
            {
                result = base.ToString();
            }

            return result;
        }
    }
}
