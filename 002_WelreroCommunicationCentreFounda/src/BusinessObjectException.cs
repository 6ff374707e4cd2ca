/*
 * Reports failures in business objects, such as reading or writing a field during serialization,
 * with messages that can be formatted from resource templates.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Welrero.CommunicationCentre.Foundation
{
    [Serializable]
    public class BusinessObjectException : Exception
    {
        public BusinessObjectException()
            : base()
        {
        }

        public BusinessObjectException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The template is formatted with the invariant culture, for example ("Field {0}", "_id")
        /// gives "Field _id".
        /// </summary>
        public BusinessObjectException(string messageFormat, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, messageFormat, args))
        {
        }

        public BusinessObjectException(Exception innerException, string message)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by BusinessObject with the original exception first and the field name as the
        /// format argument.
        /// </summary>
        public BusinessObjectException(Exception innerException, string messageFormat, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, messageFormat, args), innerException)
        {
        }

        /// <summary>
        /// Lets the exception itself be restored from a serialization stream.
        /// </summary>
        protected BusinessObjectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
