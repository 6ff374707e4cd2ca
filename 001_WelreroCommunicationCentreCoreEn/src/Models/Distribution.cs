/*
 * Holds one sending of a distribution: when it went out, the distribution list and meeting it
 * belongs to, the sender, the channel and kind, where it is stored, and the subject dossier
 * location. The constructor is empty because the class has no collections to set up.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a Distribution
    /// </summary>
    [IgnoreInCodeCoverage]
    public class Distribution : BaseEntity, IBusinessObject
    {
        public Distribution() {
        }
    
        public System.Guid Id { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> SentOn { get; set; }
        public Nullable<System.Guid> DistributionListId { get; set; }
        /// <summary>
        /// Sender is a nullable Guid, not a reference; the Party property is a separate member, and
        /// this class sets neither from the other.
        /// </summary>
        public Nullable<System.Guid> Sender { get; set; }
        public string StoreLocation { get; set; }
        public Nullable<System.Guid> CommunicationChannelId { get; set; }
        public Nullable<System.Guid> MeetingId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string DistributionKind { get; set; }
        public Guid? SubjectDossierId { get; set; }
        public string SubjectDossierFolderId { get; set; }
        public string SubjectDossierDocumentName { get; set; }

        public virtual DistributionList DistributionList { get; set; }
        public virtual Meeting Meeting { get; set; }
        public virtual Party Party { get; set; }
    }
}
