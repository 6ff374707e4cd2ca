/*
 * Links a distribution list to a selection by id. Only the list has a reference property, while
 * the selection is known by SelectionId alone.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a DistributionListSelection
    /// </summary>
    [IgnoreInCodeCoverage]
    public class DistributionListSelection: BaseEntity
    {
        public System.Guid Id { get; set; }
        public System.Guid DistributionListId { get; set; }
        public System.Guid SelectionId { get; set; }
    
        public virtual DistributionList DistributionList { get; set; }
    }
}
