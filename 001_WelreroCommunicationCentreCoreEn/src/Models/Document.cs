/*
 * Holds a stored document: its name, its raw contents as a byte array, audit fields, and optional
 * links to a message and a product, each kept both by id and by reference.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents the Document class
    /// </summary>
    public class Document
    {

        public Guid Id { get; set; }

        public string Name { get; set; }

        public byte[] Contents { get; set; }

        public Nullable<Guid> MessageId { get; set; }

        public string CreatedById { get; set; }

        public System.DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public System.DateTime LastModifiedOn { get; set; }

        public string Description { get; set; }

        public virtual Message Message { get; set; }

        public virtual Product Product { get; set; }

        /// <summary>
        /// ProductId is nullable, so a document may have no product.
        /// </summary>
        public Guid? ProductId { get; set; }
    }

}
