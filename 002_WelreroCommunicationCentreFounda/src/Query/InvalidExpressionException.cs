/*
 * Exception for expressions that cannot be evaluated, such as a function without a base expression
 * or an operator, with constructors for plain, formatted and wrapped messages.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    /// <summary>
    /// The exception thrown when an invaldi expression is encountered
    /// </summary> 
    [Serializable]
    public class InvalidExpressionException : Exception
    {

        public InvalidExpressionException()
        {
        }

        public InvalidExpressionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is formatted with the current culture from a composite format string and its
        /// arguments.
        /// </summary>
        public InvalidExpressionException(string format, params object[] args)
            : base(string.Format(CultureInfo.CurrentCulture, format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first in this overload, before the message.
        /// </summary>
        public InvalidExpressionException(Exception innerException, string message)
            : base(message, innerException)
        {
        }

        public InvalidExpressionException(Exception innerException, string format, params object[] args)
            : base(string.Format(CultureInfo.CurrentCulture, format, args), innerException)
        {
        }

        /// <summary>
        /// Restores the exception during runtime serialization, which lets the Serializable
        /// attribute work.
        /// </summary>
        protected InvalidExpressionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
