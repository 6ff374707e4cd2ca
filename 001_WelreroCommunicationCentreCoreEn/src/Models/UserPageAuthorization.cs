/*
 * Links a RoleName to one PageDefinition and one SubsetDefinition, both required through
 * non-nullable Guid keys, forming the join between pages, subsets and roles.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class UserPageAuthorization : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public System.Guid PageDefinitionId { get; set; }
        /// <summary>
        /// RoleName is a free string, not a key to a role entity in this class.
        /// </summary>
        public string RoleName { get; set; }
        public System.Guid SubsetDefinitionId { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }

        public virtual SubsetDefinition SubsetDefinition { get; set; }
        public virtual PageDefinition PageDefinition { get; set; }

    }
}
