using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// A business object whose last update through a facade is stamped.
    /// </summary>
    public interface IMainObject
    {
        DateTime? UpdatedOn { get; set; }

        string UpdatedById { get; set; }
    }
}
