/*
 * Holds one image as a Base64 string, optionally attached to a FlexObject through the nullable
 * FlexObjectId.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class Image : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public Guid? FlexObjectId { get; set; }
        public string ImageBase64 { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }

        public virtual FlexObject FlexObject { get; set; }

        /// <summary>
        /// Falls back to the Id only when Description is null; an empty Description is returned as
        /// the empty string.
        /// </summary>
        public override string ToString()
        {
            return this.Description ?? this.Id.ToString();
        }
    }
}
