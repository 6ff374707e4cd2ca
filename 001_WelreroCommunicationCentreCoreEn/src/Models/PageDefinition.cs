/*
 * Defines a page with a name, type, URL, location, page name and query string. Pages form a tree
 * through ParentId, Parent and Children, and each page is linked to the role authorisations that
 * refer to it.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class PageDefinition : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// Both collections start empty, so a new page has no children or authorisations until some
        /// are added.
        /// </summary>
        public PageDefinition()
        {
            this.UserPageAuthorizations = new HashSet<UserPageAuthorization>();
            this.Children = new HashSet<PageDefinition>();
        }

        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Location { get; set; }
        public string PageName { get; set; }
        public string QueryString { get; set; }
        /// <summary>
        /// A null ParentId marks a page with no parent, a root of the tree.
        /// </summary>
        public Guid? ParentId { get; set; }

        public virtual ICollection<UserPageAuthorization> UserPageAuthorizations { get; set; }
        public virtual ICollection<PageDefinition> Children { get; set; }
        public virtual PageDefinition Parent { get; set; }
    }
}
