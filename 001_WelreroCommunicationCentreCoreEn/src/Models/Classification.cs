/*
 * Holds a classification node in a tree: ParentId and Parent point up, Children holds the nodes
 * below, and BusinessObjectClassifications holds its links to business objects. It also carries an
 * optional administration, a validity window given by StartDate and EndDate, and audit fields, and
 * it shows itself by Name.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a Classification
    /// </summary>
    [IgnoreInCodeCoverage]
    public class Classification : BaseEntity, ITransientBusinessObject, IAdministrationHolder
    {
        /// <summary>
        /// Both collections start empty, so a new node can take children and links at once; adding
        /// a child here does not set that child's Parent or ParentId, which stay as the caller
        /// leaves them.
        /// </summary>
        public Classification() {
            BusinessObjectClassifications = new HashSet<BusinessObjectClassification>();
            Children = new HashSet<Classification>();
        }
    
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Abbreviation { get; set; }
        public Nullable<bool> IsAssignable { get; set; }
        public Nullable<System.Guid> ParentId { get; set; }
        public string Targets { get; set; }
        public string ExternalId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public Nullable<Guid> AdministrationId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool? SelfService { get; set; }
    
        public virtual Administration Administration { get; set; }
        public virtual ICollection<BusinessObjectClassification> BusinessObjectClassifications { get; set; }
        public virtual ICollection<Classification> Children { get; set; }
        public virtual Classification Parent { get; set; }

        public override string ToString()
        {
            // An empty Name and a null Name both lead to the base class text.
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
