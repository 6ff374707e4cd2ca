/*
 * Exception for persistence failures that carries, besides the usual message and inner exception,
 * an Errors collection for further exceptions. Every constructor leaves Errors as a new empty
 * collection, so callers can add to it without a null check. The format overloads build the
 * message with the current UI culture and chain to the message constructors.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Globalization;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{

    [Serializable()]
    public class PersistenceException : Exception
    {
        #region constructors
        public PersistenceException() : base()
        {
            this.Errors = new Collection<Exception>();
        }

        public PersistenceException(string message) : base(message)
        {
            this.Errors = new Collection<Exception>();
        }

        public PersistenceException(string format, params object[] args) : 
            this(String.Format(CultureInfo.CurrentUICulture, format, args))
        {}

        public PersistenceException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.Errors = new Collection<Exception>();
        }

        public PersistenceException(Exception innerException, string format, params object[] args) :
            this(String.Format(CultureInfo.CurrentUICulture, format, args), innerException)
        {
        }

        protected PersistenceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
          // Errors is not read from the serialized data, so a deserialized instance starts with an
          // empty collection.
          this.Errors = new Collection<Exception>();
        }
        #endregion

        public Collection<Exception> Errors
        {
            get;
            // Only the constructors assign the collection, but callers can still change its
            // contents.
            private set;
        }
    }
}
