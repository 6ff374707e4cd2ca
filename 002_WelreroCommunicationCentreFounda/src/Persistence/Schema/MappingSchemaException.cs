using System;
using System.Runtime.Serialization;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    /// <summary>
    /// Execption the indicates a schema issue during mapping
    /// </summary>
    [Serializable]
    public class MappingSchemaException : Exception
    {
        /// <summary>
        /// Create an instance of the exception class
        /// </summary>
        public MappingSchemaException() { }

        /// <summary>
        /// Create an instance of the exception class with an exception message
        /// </summary>
        /// <param name="message">Exception message</param>
        public MappingSchemaException(string message)
            : base(message)
        { }

        /// <summary>
        /// Create an instance of the exception class with a formatted message, using the current UI culture for the message
        /// </summary>
        /// <param name="format">Message format string</param>
        /// <param name="args">Message args</param>
        public MappingSchemaException(string format, params object[] args)
            : base(String.Format(System.Globalization.CultureInfo.CurrentUICulture, format, args)) { }

        /// <summary>
        /// Create an instance of the exception class with an exception messsage and inner exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public MappingSchemaException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Create an instance of the exception class with a formatted message and inner exception, using the current UI culture for the message
        /// </summary>
        /// <param name="innerException">Inner exception</param>
        /// <param name="format">Message format string</param>
        /// <param name="args">Message args</param>
        public MappingSchemaException(Exception innerException, string format, params object[] args)
            : base(String.Format(System.Globalization.CultureInfo.CurrentUICulture, format, args), innerException) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="MappingSchemaException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected MappingSchemaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
