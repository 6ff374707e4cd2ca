using System;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// The data of <see cref="BusinessObject.Deleted"/>.
    /// </summary>
    public class DeletingEventArgs : EventArgs
    {
    }
}
