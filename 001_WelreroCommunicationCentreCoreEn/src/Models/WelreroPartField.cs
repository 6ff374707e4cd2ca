/*
 * Field entity belonging to one WelreroPartDefinition through the required
 * WelreroPartDefinitionId. It carries a parameter name, list and search SQL texts, data and
 * control types, a Position and an IsBetween flag.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class WelreroPartField : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// Returns Name when it is non-empty, otherwise the base ToString.
        /// </summary>
        public override string ToString()
        {
            return !string.IsNullOrEmpty(Name) ? Name : base.ToString();
        }
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string ParameterName { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string ModifiedById { get; set; }
        public string ListItemsSql { get; set; }
        public string SearchQuerySql { get; set; }
        public System.Guid WelreroPartDefinitionId { get; set; }
        /// <summary>
        /// Nullable, so a field with no Position has no defined order here.
        /// </summary>
        public Nullable<int> Position { get; set; }
        public string DataType { get; set; }
        public string ControlType { get; set; }
        public bool IsBetween { get; set; }
        public virtual WelreroPartDefinition Definition { get; set; }
    }
}
