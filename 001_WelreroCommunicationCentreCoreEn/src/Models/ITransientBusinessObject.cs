using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// A business object that is current between its start and end dates (either may be open).
    /// </summary>
    public interface ITransientBusinessObject : IBusinessObject
    {
        DateTime? StartDate { get; set; }

        DateTime? EndDate { get; set; }
    }
}
