/*
 * Transfers a stored document with its raw bytes and optional links to a message and a product; it
 * implements IBusinessObject directly instead of deriving from BusinessObjectDTO.
 */
using System;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]
    public class DocumentDTO : IBusinessObject
    {
        public Guid Id { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string Name { get; set; }
        
        /// <summary>
        /// Newtonsoft writes a byte array as a base64 string.
        /// </summary>
        public byte[] Contents { get; set; }

        public Guid? MessageId { get; set; }

        public string Description { get; set; }

        public Guid? ProductId { get; set; }
    }
}
