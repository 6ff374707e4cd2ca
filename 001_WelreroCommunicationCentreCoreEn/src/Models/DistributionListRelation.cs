/*
 * Links a child distribution list to a parent list by ChildId and ParentId, with references to
 * both lists. DistributionList holds these rows in its Children and Parents collections, and this
 * class implements no business object interface.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a DistributionListRelation
    /// </summary>
    [IgnoreInCodeCoverage]
    public class DistributionListRelation: BaseEntity
    {
        public System.Guid Id { get; set; }
        public System.Guid ChildId { get; set; }
        public System.Guid ParentId { get; set; }

        public virtual DistributionList ChildDistributionList { get; set; }
        public virtual DistributionList ParentDistributionList { get; set; }
    }
}
