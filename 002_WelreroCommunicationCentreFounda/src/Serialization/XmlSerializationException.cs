using System;

namespace Welrero.CommunicationCentre.Foundation.Serialization
{
    /// <summary>
    /// Thrown when business objects or expressions cannot be written as XML or read back from it.
    /// </summary>
    [Serializable]
    public class XmlSerializationException : Exception
    {
        public XmlSerializationException(string message) : base(message) { }
        protected XmlSerializationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
