/*
 * Defines three message shapes: the full message with body, subject, send and receive times and
 * sender and receiver party ids; a message type linked to an optional administration id; and a
 * flat paged row that carries the type as text instead of an id.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class MessageDTO : BusinessObjectDTO
    {
        public MessageDTO()
        {
        }

        /// <summary>
        /// Overrides the base Id, so the base class must declare it virtual, abstract or override.
        /// </summary>
        public override Guid Id { get; set; }

        public int? Number { get; set; }

        [WelreroHTML]
        public string Body { get; set; }

        public string Subject { get; set; }
        
        public string MessageKind { get; set; }

        public DateTime? Received { get; set; }

        public DateTime? Sent { get; set; }

        public Guid? MessageTypeId { get; set; }

        public Guid? PartyIdReceiver { get; set; }
        public Guid? PartyIdSender { get; set; }
    }

    public class MessageTypeDTO : BusinessObjectDTO
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Guid? AdministrationId { get; set; }
    }

    public class MessagePagedDTO
    {
        public Guid Id { get; set; }

        public DateTime? Received { get; set; }

        public string Subject { get; set; }

        public string MessageType { get; set; }
    }
}
