/*
 * Forward-only enumerator over a BusinessObjectReader: each MoveNext calls Read and exposes the
 * reader's CurrentBusinessObject as Current. It disposes the reader at the end or on Dispose only
 * when built with disposeReader set to true; otherwise the caller keeps ownership. Reset is not
 * supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Common
{
    /// <summary>
    /// Wraps a IDataReader object and provides the ability to enumerate it
    /// independant of how the IDataReader allows itself to be enumerated
    /// </summary>
    public sealed class BusinessObjectEnumerator<TBusinessObject> : IEnumerator<TBusinessObject> where TBusinessObject : BusinessObject
    {
        #region Fields
        private BusinessObjectReader<TBusinessObject> _reader;
        private bool _disposeReader;
        
        /// <summary>
        /// Holds the last object yielded; it is null before the first successful MoveNext.
        /// </summary>
        private TBusinessObject _current;
        #endregion

        #region Constructors
        public BusinessObjectEnumerator(BusinessObjectReader<TBusinessObject> reader)
            : this(reader, false)
        {
        }

        public BusinessObjectEnumerator(BusinessObjectReader<TBusinessObject> reader, bool disposeReader)
        {   
            if (reader == null)
                throw new ArgumentNullException("reader");

            _reader = reader;
            _disposeReader = disposeReader;            
        }
        #endregion

        #region IEnumerator<TBusinessObject> Members

        public TBusinessObject Current
        {
            get
            {
                return _current;
            }
            private set
            {
                _current = value;
            }
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The reader reference is dropped whether or not it was disposed, so MoveNext returns
        /// false afterwards; Current is cleared only when the argument is true.
        /// </summary>
        public void Dispose(bool unmanaged)
        {
            if (_disposeReader && _reader != null)
            {
                _reader.Dispose();
            }

            _reader = null;

            if (unmanaged)
            {
                _current = null;
            }
        }
        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            // A reader with no rows ends enumeration at once, without calling Read.
            if ((_reader == null) || (_reader.HasRows == false))
                return false;

            // the reader readies the BusinessObject
            if (_reader.Read() == false)
            {
                // At the end of the rows an owned reader is disposed here, but the reference is
                // kept, so a later Dispose call disposes it again.
                if (_disposeReader)
                {
                    _reader.Dispose();
                }
                return false;
            }

            Current = _reader.CurrentBusinessObject;

            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
