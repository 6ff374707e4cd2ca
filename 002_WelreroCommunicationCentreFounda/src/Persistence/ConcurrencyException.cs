using System;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    /// Thrown when a business object was changed both in the session and in the data store, so the
    /// two values of a member conflict.
    /// </summary>
    [Serializable]
    public class ConcurrencyException : Exception
    {
        public ConcurrencyException(string message) : base(message) { }
        protected ConcurrencyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The business object that holds the conflicting change, when known.
        /// </summary>
        [field: NonSerialized]
        public BusinessObject ConflictingBusinessObject { get; set; }
    }
}
