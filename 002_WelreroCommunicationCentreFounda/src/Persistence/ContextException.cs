/*
 * Exception raised by persistence-context code for invalid state, such as an object key without a
 * type or a value; it only forwards the standard constructors.
 */
using System;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    [Serializable]
    public class ContextException : Exception
    {
        public ContextException() {}
        public ContextException(string message) : base(message) { }
        public ContextException(string message, Exception innerException) : base(message, innerException) { }
        protected ContextException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
