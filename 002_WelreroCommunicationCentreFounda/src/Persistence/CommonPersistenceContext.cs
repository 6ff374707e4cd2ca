namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    ///	This class is responsible for representing all persistence actions in a single unit.
    /// </summary>
    public class CommonPersistenceContext : PersistenceContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonPersistenceContext"/> class.
        /// </summary>
        /// <param name="session">The <see cref="Session"/> for the persistence context.</param>
        internal CommonPersistenceContext(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// The method is called when the specified business object is added.
        /// </summary>
        /// <param name="obj">Object added to the persistence context.</param>
        /// <param name="info">The persistence object info of the business object.</param>
        protected override void OnBusinessObjectAdded(BusinessObject obj, ObjectInfo info)
        {
            ConstructGraph(info, obj);
        }

        /// <summary>
        /// The method is called when the specified business object is removed.
        /// </summary>
        /// <param name="obj">Object removed from the persistence context.</param>
        /// <param name="info">The persistence object info of the object.</param>
        protected override void OnBusinessObjectRemoved(BusinessObject obj, ObjectInfo info)
        {
            DestroyGraph(info, obj);
        }
    }
}
