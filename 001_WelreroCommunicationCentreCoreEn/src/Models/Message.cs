/*
 * Records one message between parties: subject, body, sender remark, sent and received times,
 * channel, type and document links. It also carries planning fields such as planned and definitive
 * dates, declarable hours and the last reaction date. It can belong to an administration,
 * department, helpdesk and project by nullable keys, and holds classifications, documents and a
 * collection of messages named Parent.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;


    public partial class Message : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public string Body { get; set; }
        public Nullable<System.Guid> CommunicationChannelId { get; set; }
        public string DocumentFolderUrl { get; set; }
        public string ExternalId { get; set; }
        public Nullable<System.Guid> MessageTypeId { get; set; }
        /// <summary>
        /// Both party keys are nullable, so a message may lack a sender or a receiver.
        /// </summary>
        public Nullable<System.Guid> PartyIdReceiver { get; set; }
        public Nullable<System.Guid> PartyIdSender { get; set; }
        public Nullable<System.DateTime> Received { get; set; }
        public string SenderRemark { get; set; }
        public Nullable<System.DateTime> Sent { get; set; }
        public string Subject { get; set; }
        public string DocumentLibraryUrl { get; set; }
        public Nullable<int> Number { get; set; }
        /// <summary>
        /// ParentId holds one nullable Guid, whereas the Parent property below is a collection
        /// rather than a single message.
        /// </summary>
        public Nullable<System.Guid> ParentId { get; set; }
        /// <summary>
        /// FlexElements is a plain string, and any structure inside it is not parsed here.
        /// </summary>
        public string FlexElements { get; set; }
        /// <summary>
        /// Finished is nullable, so unset is distinct from false.
        /// </summary>
        public Nullable<bool> Finished { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public Guid? DepartmentId { get; set; }
        public Guid? AdministrationId { get; set; }
        public Guid? HelpdeskId { get; set; }
        public string MessageKind { get; set; }
        public DateTime? DefinitiveDate { get; set; }
        public decimal? DeclarableHours { get; set; }
        public DateTime? PlannedDate { get; set; }
        public Guid? ProjectId { get; set; }
        public DateTime? LastReactionDate { get; set; }
        public string NextActionBy { get; set; }

        public virtual Administration Administration { get; set; }
        public virtual ICollection<BusinessObjectClassification> BusinessObjectClassifications { get; set; }
        public virtual Department Department { get; set; }
        public virtual MessageType MessageType { get; set; }
        public virtual ICollection<Message> Parent { get; set; }
        public virtual Party Party { get; set; }
        public virtual ICollection<Document> Documents { get; set; }
        public virtual Party Sender { get; set; }

        /// <summary>
        /// The three collections start empty, so a new message has no null collections.
        /// </summary>
        public Message()
        {
            this.BusinessObjectClassifications = new HashSet<BusinessObjectClassification>();
            this.Parent = new HashSet<Message>();
            this.Documents = new HashSet<Document>();
        }
    }
}
