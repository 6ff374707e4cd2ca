using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using System;
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class UserPageAuthorizationDTO : BusinessObjectDTO
    {
        /// <summary>
        /// pk
        /// </summary>
        public override System.Guid Id { get; set; }

        /// <summary>
        /// Default display
        /// </summary>
        public string RoleName { get; set; }

        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }

        /// <summary>
        /// Property representing the FK pair
        /// </summary>
        public virtual PageDefinitionDTO PageDefinition { get; set; }

        /// <summary>
        /// Property representing the FK pair
        /// </summary>
        public virtual SubsetDefinitionDTO SubsetDefinition { get; set; }

    }
}
