/*
 * Definition entity holding view SQL text, a Type, and a default sort column and direction, with
 * its WelreroPartField children in Fields.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class WelreroPartDefinition : BaseEntity, IBusinessObject
    {
        public override string ToString()
        {
            return !string.IsNullOrEmpty(Name) ? Name : base.ToString();
        }

        /// <summary>
        /// Fields starts as an empty HashSet so fields can be added before the entity is saved.
        /// </summary>
        public WelreroPartDefinition()
        {
            this.Fields = new HashSet<WelreroPartField>();
        }

        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string ModifiedById { get; set; }
        /// <summary>
        /// Stored as plain text; this class neither validates nor runs it.
        /// </summary>
        public string ViewDefinitionSql { get; set; }
        public string Type { get; set; }
        public string SortColumnName { get; set; }
        public string SortDirection { get; set; }
        public virtual ICollection<WelreroPartField> Fields { get; set; }
    }
}
