using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;


namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    /// <summary>
    /// A typed reader over a collection of BusinessObjects that have been retrieved from a <see cref="SqlPersistenceProvider"/>.
    /// </summary>
    public class SqlBusinessObjectReader<TBusinessObject> : BusinessObjectReader<TBusinessObject>
        where TBusinessObject : BusinessObject
    {
        private bool _cleanupConnection;
        private DbDataReader _reader;
        private SqlCommand _command;
        private SqlBusinessObjectBuilder _lastBuilder;
        private string _lastBusinessObjectTypeName;
        private Dictionary<string, SqlBusinessObjectBuilder> _builders = new Dictionary<string, SqlBusinessObjectBuilder>();

        private DbDataReader Reader
        {
            get
            {
                // Create the real reader on demand
                if (_reader == null && Command != null)
                {
                    if (_command.Connection.State == ConnectionState.Closed)
                    {
                        _command.Connection.Open();
                    }
                    _reader = _command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                return _reader;
            }
        }

        internal protected SqlBusinessObjectReader(SqlPersistenceProvider provider, Session session, Expression expression)
            : base(provider, session, expression)
        {
            this._cleanupConnection = true;
        }

        internal protected SqlBusinessObjectReader(SqlPersistenceProvider provider, Session session, Expression expression, int pageIndex, int pageSize)
            : base(provider, session, expression, pageIndex, pageSize)
        {
            this._cleanupConnection = true;
        }

        internal protected SqlBusinessObjectReader(SqlPersistenceProvider provider, Session session, SqlCommand command)
            : base(provider, session, null)
        {
            this._cleanupConnection = false;
            this._command = command;
        }

        /// <summary>
        /// Returns the <see cref="SqlCommand"/> that is being used to retrieve the data.
        /// </summary>
        public SqlCommand Command
        {
            get
            {
                // Create the command on demand
                if (_command == null && Expression == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.SBOR_ReaderClosed, "Command"));
                }
                if (_command == null)
                {
                    _command = ((SqlPersistenceProvider)this.Session.PersistenceProvider).CreateFetchAllCommand(Expression, PageIndex, PageSize);
                    _command.CommandTimeout = Settings.Default.CommandTimeout;
                }
                return _command;
            }
        }

        /// <summary>
        /// Closes this ObjectReader. After calling this method the reader will not longer be usable (and will be disposed)
        /// </summary>
        public override void Close()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_command != null)
            {
                _command.Connection.Close();
                _command.Dispose();
                _command = null;
            }
            base.Close();
        }

        /// <summary>
        /// Returns an IEnumerator that can be used to enumerate the retrieved BusinessObjects.
        /// </summary>
        /// <returns>An enumerator that can be used to enumerate the retrieved BusinessObjects</returns>
        public override IEnumerator GetEnumerator()
        {
            return new BusinessObjectEnumerator<TBusinessObject>(this, _cleanupConnection);
        }

        /// <summary>
        /// Gets a boolean value indicating wether this ObjectReader has been closed/disposed
        /// </summary>
        public override bool IsClosed
        {
            get { return _command == null && Expression == null || Reader == null || _reader.IsClosed; }
        }

        /// <summary>
        /// Returns true if the underlying DataReader has rows
        /// </summary>
        public override bool HasRows
        {
            get
            {
                if (_reader != null && IsClosed || Reader == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.SBOR_ReaderClosed, "HasRows"));
                }
                return Reader.HasRows;
            }
        }

        /// <summary>
        /// Reads the next BusinessObject returned from the <see cref="SqlPersistenceProvider"/>
        /// </summary>
        /// <returns>True if a BusinessObject was read, false if there are no more BusinessObjects</returns>
        public override bool Read()
        {
            if (_reader != null && IsClosed || Reader == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.SBOR_ReaderClosed, "Read"));
            }
            DbDataReader reader = Reader;
            TBusinessObject businessObject;
            do
            {
                if (!reader.Read())
                {
                    return false;
                }
                string businessObjectTypeName = reader.GetString(0);
                SqlBusinessObjectBuilder builder = _lastBuilder;
                if (_lastBusinessObjectTypeName != businessObjectTypeName)
                {
                    _lastBusinessObjectTypeName = businessObjectTypeName;
                    if (!_builders.TryGetValue(businessObjectTypeName, out builder))
                    {
                        Type businessObjectType = Type.GetType(reader.GetString(0));
                        builder = Provider.GetBusinessObjectBuilder(businessObjectType) as SqlBusinessObjectBuilder;
                        _builders.Add(businessObjectTypeName, builder);
                    }
                    _lastBuilder = builder;
                }
                //  if cached return from cache
                businessObject = Session.Context.GetBusinessObject(builder.BuildObjectKey(reader)) as TBusinessObject;
                if (businessObject == null)
                {
                    businessObject = builder.BuildBusinessObject(reader) as TBusinessObject;
                }

                CurrentBusinessObject = businessObject;
            } while (businessObject == null);

            return true;
        }

        /// <summary>
        /// A helper method for cleaning up the ObjectReader
        /// </summary>
        /// <param name="disposing">A boolean flag indicating wether we are disposing (true) or finalizing (false)</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_builders != null)
                {
                    _builders.Clear();
                }
                if (_reader != null)
                {
                    _reader.Close();
                }
                if (_command != null)
                {
                    _command.Dispose();
                }
                if (_lastBuilder != null)
                {
                    _lastBuilder = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
