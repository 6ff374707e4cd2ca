/*
 * Holds a dossier for an associated party, with a document library location and template, a quick
 * launch entry with an optional id and parent id, a folder list kept as one string, an error flag
 * and audit fields. It has no constructor or collections.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents the Dossier class
    /// </summary>
    public class Dossier
    {
        public Guid Id { get; set; }

        public string Description { get; set; }

        public byte[] Expression { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// AssociatedParty is a nullable Guid kept separate from the Party reference, and nothing
        /// here sets one from the other.
        /// </summary>
        public Nullable<Guid> AssociatedParty { get; set; }

        public string ExternalId { get; set; }

        public string DocumentLibraryUrl { get; set; }

        public Nullable<Guid> AdministrationId { get; set; }

        public string Type { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string DocumentLibraryTemplate { get; set; }

        public string QuickLaunchName { get; set; }

        public Guid DocumentLibraryId { get; set; }

        public int? QuickLaunchId { get; set; }

        public int? QuickLaunchParentId { get; set; }

        public string Folders { get; set; }

        public bool HasErrors { get; set; }

        public virtual Party Party { get; set; }
    }
}
