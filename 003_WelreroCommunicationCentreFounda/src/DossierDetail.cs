using System;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    /// <summary>
    /// A dossier chosen to save to: a relation (party) dossier or a subject dossier.
    /// </summary>
    public class DossierDetail
    {
        public string Name { get; set; }

        /// <summary>
        /// Full url of the selected folder within the dossier.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Full url of the dossier (its document library).
        /// </summary>
        public string Dossierpath { get; set; }

        public Guid DossierId { get; set; }

        public Guid DocumentLibraryId { get; set; }

        public bool IsRelationDossier { get; set; }

        public bool IsSubjectDossier { get; set; }
    }
}
