using System;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    /// <summary>
    /// Raised when a dossier tree could not be loaded from the web service.
    /// </summary>
    public delegate void PortalLoadError(object sender, Exception e);

    /// <summary>
    /// Raised when a dossier selector meets an error the user must be told about.
    /// </summary>
    public delegate void PortalError(object sender, Exception e);

    /// <summary>
    /// Raised when the selected dossier changes; the arguments hold the old and the new dossier.
    /// </summary>
    public delegate void DossierEventHandler(object sender, DossierArgs e);
}
