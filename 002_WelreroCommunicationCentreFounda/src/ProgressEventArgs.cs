using System;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// The data of <see cref="BusinessObject.Progressed"/>.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
    }
}
