using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// An image of a flex object, stored as a base64 string and linked by FlexObjectId. Without a
    /// Name, the inherited ToString returns the Id.
    /// </summary>
    [IgnoreInCodeCoverage]
    public class ImageDTO : BusinessObjectDTO
    {
        public override Guid Id { get; set; }

        public Guid FlexObjectId { get; set; }

        public string ImageBase64 { get; set; }
    }
}
