/*
 * Names a subset by a type and a SqlQuery string, and lists the user page authorisations that
 * refer to it.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class SubsetDefinition : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// UserPageAuthorizations starts empty so links can be added at once.
        /// </summary>
        public SubsetDefinition()
        {
            this.UserPageAuthorizations = new HashSet<UserPageAuthorization>();
        }

        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// SqlQuery is stored as plain text, and this class neither runs nor checks it.
        /// </summary>
        public string SqlQuery { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }

        public virtual ICollection<UserPageAuthorization> UserPageAuthorizations { get; set; }
    }
}
