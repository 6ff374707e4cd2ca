using System;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// How <see cref="BusinessObject.Delete(DeleteOptions)"/> deletes an object: whether the
    /// deletion is saved at once or waits for the next update of the session.
    /// </summary>
    public class DeleteOptions
    {
        /// <summary>
        /// Only <paramref name="persistObject"/> is read by this library; the other arguments are
        /// accepted in the form BusinessObject.Delete(bool) passes them.
        /// </summary>
        public DeleteOptions(bool persistObject, int level, Guid referenceId, bool cascade)
        {
            PersistObject = persistObject;
        }

        /// <summary>
        /// Whether the session saves the deletion at once.
        /// </summary>
        public bool PersistObject { get; private set; }
    }
}
