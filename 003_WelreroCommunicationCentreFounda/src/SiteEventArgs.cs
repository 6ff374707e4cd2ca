/*
 * Event data holding a path string and a Guid, both settable.
 */
using System;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public class SiteEventArgs : EventArgs {
    
        public string Path { get; set; }

        public Guid Id { get; set; }
    }
}
