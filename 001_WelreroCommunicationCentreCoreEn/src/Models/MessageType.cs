/*
 * Names a type of message, optionally per administration, and lists the messages of that type.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;


    public partial class MessageType : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        /// <summary>
        /// AdministrationId is nullable, so a message type may have no administration.
        /// </summary>
        public Guid? AdministrationId { get; set; }

        public virtual Administration Administration { get; set; }
        public virtual ICollection<Message> Messages { get; set; }

        /// <summary>
        /// Messages starts as an empty HashSet, ready for additions.
        /// </summary>
        public MessageType()
        {
            this.Messages = new HashSet<Message>();
        }
    }
}
