using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// An entity or DTO with an identity and its creation and modification stamps.
    /// </summary>
    public interface IBusinessObject
    {
        Guid Id { get; set; }

        DateTime CreatedOn { get; set; }

        string CreatedById { get; set; }

        DateTime LastModifiedOn { get; set; }

        string ModifiedById { get; set; }
    }
}
