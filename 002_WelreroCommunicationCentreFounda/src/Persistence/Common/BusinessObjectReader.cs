/*
 * Presents a sequence of business objects through the ADO.NET DbDataReader interface, treating
 * each visible schema member of the current object as a column. The column list comes from the
 * session's entity schema for TBusinessObject with hidden members removed, and an ordinal is
 * simply a position in that list. Every typed accessor funnels into one private Get overload,
 * which reads the member from CurrentBusinessObject and converts the value to the requested type.
 * Name-to-ordinal lookups, the member list and the schema table are cached, and assigning a
 * different entity to Class discards all three together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Versioning;

using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Query;

using Res = Welrero.CommunicationCentre.Foundation.Properties.Resources;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Common
{
    /// <summary>
    ///   Basic implementation logic for <see cref="TBusinessObject">business object</see> data <see cref="DbDataReader"/>s.
    /// </summary>
    /// <typeparam name="TBusinessObject">The type of the <see cref="TBusinessObject">business object</see> being read.</typeparam>
    /// <seealso cref="IDataReader"/>
    public abstract class BusinessObjectReader<TBusinessObject> : DbDataReader, IEnumerable<TBusinessObject>
        where TBusinessObject : BusinessObject
    {

        private Query.Expression _expression;
        private Session _session;
        private PersistenceProvider _provider;
        /// <summary>
        /// Resolved lazily from the session's entity schema on the first read of Class; it is the
        /// source of the member list and therefore of every ordinal.
        /// </summary>
        private Schema.Entity _class;
        /// <summary>
        /// Visible (non-hidden) members in schema order; a member's index in this list is its
        /// ordinal, so GetName, GetOrdinal, Get and GetSchemaTable all agree on numbering.
        /// </summary>
        private List<Schema.Member> _members;
        /// <summary>
        /// Schema table built once by GetSchemaTable and reused until Class is assigned a different
        /// entity.
        /// </summary>
        private DataTable _schema;
        /// <summary>
        /// The row being read; when null, most accessors throw InvalidOperationException and the
        /// Try methods return false.
        /// </summary>
        private TBusinessObject _currentBusinessObject;


        
        /// <summary>
        /// Keys are upper-cased with the invariant culture, so "subject" and "Subject" share the
        /// key "SUBJECT"; only successful lookups are stored.
        /// </summary>
        private Dictionary<string, int> _indexForMemberName = new Dictionary<string, int>();

        /// <summary>
        ///   The expression for this query result.
        /// </summary>
        public Welrero.CommunicationCentre.Foundation.Query.Expression Expression
        {
            get { return this._expression; }
        }



        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <value>The session.</value>
        protected Session Session
        {
            get { return this._session; }
        }


        /// <summary>
        /// Gets the provider.
        /// </summary>
        /// <value>The provider.</value>
        protected PersistenceProvider Provider
        {
            get { return this._provider; }
        }

        /// <summary>gets the current business object.</summary>
        public TBusinessObject CurrentBusinessObject
        {
            get { return this._currentBusinessObject; }
            set { this._currentBusinessObject = value; }
        }

        /// <summary>
        ///   The <seealso cref="Entity"/> that represents <see cref="TBusinessObject">the type of business object</see> being read.
        /// </summary>
        protected Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity Class
        {
            get
            {
                // Looks up the entity through Session, so the first read of Class needs a session
                // to be present.
                if (this._class == null)
                    this._class = this.Session.Schema.EntitySchema.GetEntityForType(typeof(TBusinessObject));
                return this._class;
            }
            set
            {
                // Resets when exactly one side is null, when the current entity is null, or when
                // both are set but describe different entity types; assigning an entity of the
                // same type keeps the existing caches.
                if (this._class == null ^ value == null
                    || this._class == null
                    || this._class.EntityType != value.EntityType)
                {
                    this._class = value;
                    // Ordinals, cached name lookups and the schema table all derive from the old
                    // entity's members, so they are cleared together to keep them consistent with
                    // the new one.
                    this._members = null;
                    this._indexForMemberName = new Dictionary<string, int>();
                    this._schema = null;
                }
            }
        }

        /// <summary>
        ///   The <see cref="Member">members</see> of type <typeparamref name="TBusinessObject"/>.
        /// </summary>
        protected IList<Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member> Members
        {
            get
            {
                // Reading Class here triggers its lazy resolution, which is why _class can then be
                // used directly; hidden members are filtered out and never get an ordinal.
                if (this._members == null && this.Class != null)
                    this._members = this._class.AllMembers.FindAll(delegate (Member member) {
                        return !member.IsHidden;
                        });
                return this._members;
            }
        }

        /// <summary>
        ///   How many "<code>SELECT</code>" queries deep the current query is executing.
        /// </summary>
        /// <value>0 (zero), because of (LINQ to) Welrero.CommunicationCentre.Query's object-query scheme apart from SQL.</value>
        /// <exception cref="InvalidOperationException"/>
        public override int Depth
        {
            get
            {
                if (this.IsClosed)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "Depth"));
                // Always 0 while open, because the reader never nests result sets.
                return 0;
            }
        }

        /// <summary>
        ///   The number of fields behind the currently accessible
        ///   <see cref="TBusinessObject">business object</see>.
        /// </summary>
        /// <exception cref="InvalidOperationException"/>
        public override int FieldCount
        {
            get
            {
                if (this.IsClosed)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "FieldCount"));
                if (this.CurrentBusinessObject == null)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "FieldCount"));

                // Returns -1 rather than 0 when no member list could be built, letting callers
                // tell "no schema" apart from "entity with no visible members".
                return this.Members != null ? this._members.Count : -1;
            }
        }

        /// <summary>
        ///   The index of the page this reader was created for.
        /// </summary>
        public int PageIndex { get; private set; }

        /// <summary>
        /// The size of the page this reader was created for.
        /// </summary>
        public int PageSize { get; private set; }




        /// <summary>
        ///   Creates a new instance of <see cref="BusinessObjectReader{TBusinessObject}">BusinessObjectReader</see>,
        ///   which represents the specified <see cref="Session">session</see>,
        ///   and represents the result set of the specified
        ///   <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression">expression</see>.
        /// </summary>
        /// <param name="provider">
        ///   The <see cref="PersistenceProvider">provider</see> to use when creating the reader.
        /// </param>
        /// <param name="session">
        ///   The <see cref="Session">session</see> with which to start the reader.
        /// </param>
        /// <param name="expression">
        ///   The expression that represents the query.
        /// </param>
        protected BusinessObjectReader(PersistenceProvider provider, Session session, Welrero.CommunicationCentre.Foundation.Query.Expression expression)
        {
            // Stores the collaborators only; the entity, members and schema are resolved later, on
            // first use.
            this._provider = provider;
            this._expression = expression;
            this._session = session;
        }

        /// <summary>
        ///   Creates a new instance of <see cref="BusinessObjectReader{TBusinessObject}">BusinessObjectReader</see>,
        ///   which represents the specified <see cref="Session">session</see>,
        ///   and represents the result set of the specified
        ///   <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression">expression</see>.
        /// </summary>
        /// <param name="provider">
        ///   The <see cref="PersistenceProvider">provider</see> to use when creating the reader.
        /// </param>
        /// <param name="session">
        ///   The <see cref="Session">session</see> with which to start the reader.
        /// </param>
        /// <param name="expression">
        ///   The expression that represents the query.
        /// </param>
        /// <param name="pageIndex">The index of the page.</param>
        /// <param name="pageSize">The size of the page.</param>
        protected BusinessObjectReader(PersistenceProvider provider, Session session, Welrero.CommunicationCentre.Foundation.Query.Expression expression,
                                    int pageIndex, int pageSize)
            : this(provider, session, expression)
        {
            // With the three-argument constructor these stay 0, since that constructor never
            // assigns them.
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }




        /// <summary>
        ///   Reset the reader object without closing it.
        /// </summary>
        public override void Close()
        {
            // Only clears the expression and session references; the cached members, name lookups
            // and schema table are kept.
            this._expression = null;
            this._session = null;
        }

        /// <summary>
        ///  Attempts to locate the <paramref name="memberName"/>, get its value, and assign it to
        ///   <paramref name="result"/> of the currently accessible <see cref="TBusinessObject">business object</see>.
        /// </summary>
        /// <typeparam name="TResult">The .NET CLR type to which to map the value of the member.</typeparam>
        /// <param name="memberName">
        ///   The name or alias of the <see cref="Member"/> (recommended) or actual field or property.
        /// </param>
        /// <param name="result">The value returned from this method.</param>
        /// <returns>
        ///   A valid boolean value that determines the outcome of 
        ///   trying to locate the member in the business object's key-value pair.
        /// </returns>
        public bool TryGet<TResult>(string memberName, out TResult result)
        {
            // Every failure path leaves result at the default of TResult, so a caller that ignores
            // the return value sees 0, false or null.
            result = default(TResult);

            if (this.IsClosed)
                return false;

            if (this.CurrentBusinessObject == null)
                return false;

            // Resolves the name against member names and aliases; -1 means neither matched.
            int ordinal = GetOrdinal(memberName);
            if (ordinal == -1)
                return false;

            // The ordinal overload reports conversion failures as false instead of throwing.
            return TryGet<TResult>(ordinal, out result);
        }

        /// <summary>
        /// Gets the value of the named member.
        /// </summary>
        /// <typeparam name="TResult">The type of the res.</typeparam>
        /// <param name="memberName">The member.</param>
        /// <returns>
        ///    (TResult)value
        /// </returns>
        public TResult Get<TResult>(string memberName)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "Get<" + typeof(TResult).Name + ">(string)"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "Get<" + typeof(TResult).Name + ">(string)"));

            // An unknown name raises InvalidOperationException naming the entity type and the
            // requested member.
            int ordinal = GetOrdinal(memberName);
            if (ordinal == -1)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.NoSuchMember, this.Class.EntityType.Name, memberName));

            return Get<TResult>(ordinal);
        }


        /// <summary>
        ///  Attempts to locate a value by its <paramref name="ordinal"/>, and assign it to
        ///   <paramref name="result"/> of the currently accessible <see cref="TBusinessObject">business object</see>.
        /// </summary>
        /// <typeparam name="TResult">The .NET CLR type to which to map the value.</typeparam>
        /// <param name="ordinal">
        ///    The ordinal (i.e., the number from 0 (zero) to <c>FieldCount</c> -1) of the value to try to locate.
        /// </param>
        /// <param name="result">The value returned from this method.</param>
        /// <returns>
        ///   A valid boolean value that determines the outcome of 
        ///   trying to locate the <seealso cref="Member"/> in the business object's field count.
        /// </returns>
        public bool TryGet<TResult>(int ordinal, out TResult result)
        {
            Exception exception;
            // The private overload performs the closed, current-object, range and conversion
            // checks itself, so no exception escapes here for those cases.
            this.Get<TResult>(ordinal, out exception, out result);

            return exception == null;
        }

        /// <summary>
        ///   Gets the value of the specified ordinal, and 
        ///   assigns it to <typeparamref name="TResult">the specified</typeparamref> type.
        /// </summary>
        /// <typeparam name="TResult">The desired .NET CLR type of the value.</typeparam>
        /// <param name="ordinal">
        ///    The ordinal (i.e., the number from 0 (zero) to <c>FieldCount</c> -1) of the value to get.
        /// </param>
        /// <returns>
        ///    A value of <typeparamref name="TResult">TResult</typeparamref>.
        /// </returns>
        public TResult Get<TResult>(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "Get<" + typeof(TResult).Name + ">(int)"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "Get<" + typeof(TResult).Name + ">(int)"));

            // Checks the ordinal against the member count; the private overload called below
            // repeats the check and rejects any ordinal at or beyond the count with
            // ArgumentOutOfRangeException.
            int fieldCount = (this.Members == null ? -1: this._members.Count);
            if (ordinal < 0 || ordinal > fieldCount)
                throw new ArgumentOutOfRangeException("ordinal");

            Exception exception;
            TResult result = default(TResult);

            this.Get<TResult>(ordinal, out exception, out result);

            // The failure is built by the private overload and rethrown here, so the caller sees
            // an InvalidOperationException, ArgumentOutOfRangeException or InvalidCastException.
            if (exception != null)
                throw exception;

            return result;
        }

        /// <summary>
        /// Central read-and-convert routine: it reports failures through the exception out
        /// parameter instead of throwing, so the Try methods can return false and the throwing
        /// accessors can simply rethrow.
        /// </summary>
        private void Get<TResult>(int ordinal, out Exception exception, out TResult result)
        {
            exception = null;
            result = default(TResult);

            if (this.IsClosed)
            {
                exception = new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "Get<" + typeof(TResult).Name + ">(int)"));
                return;
            }

            if (this.CurrentBusinessObject == null)
            {
                exception = new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "Get<" + typeof(TResult).Name + ">(int)"));
                return;
            }

            int fieldCount = (this.Members == null ? -1 : this._members.Count);
            // Valid ordinals run from 0 to count - 1; with three members, ordinal 3 is rejected
            // here.
            if (ordinal < 0 || ordinal >= fieldCount)
            {
                exception = new ArgumentOutOfRangeException("ordinal");
                return;
            }

            // Reads the member value through its MemberInfo from the current business object.
            object value = _members[ordinal].MemberInfo.GetValue(this.CurrentBusinessObject);

            // A null member yields the default of TResult, so a null value read as int comes back
            // as 0 with no exception; IsDBNull is the way to detect it.
            if (value == null)
            {
                result = default(TResult);
                return;
            }

            // No conversion is needed when the value already fits the target, for example a string
            // read as object or as string.
            if (typeof(TResult).IsAssignableFrom(value.GetType()))
            {
                result = (TResult)value;
                return;
            }

            Exception temp = null;
            try
            {
                // Conversion is attempted in three stages: IConvertible, then a converter for the
                // target type, then a converter for the value's own type; the first stage that
                // succeeds wins.
                if (value is IConvertible)
                {
                    try
                    {
                        // Uses the invariant culture, so a stored string "42" read as int gives 42
                        // and a stored int 1 read as bool gives true, whatever the current culture
                        // is.
                        result = (TResult)Convert.ChangeType(value, typeof(TResult), CultureInfo.InvariantCulture);
                        return;
                    }
                    catch (Exception) { }
                }

                // The target type's converter is asked whether it can convert from the value's
                // runtime type.
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(TResult));
                if (converter != null && converter.CanConvertFrom(value.GetType()))
                {
                    result = (TResult)converter.ConvertFrom(value);
                    return;
                }

                // Falls back to the converter of the value itself and asks whether it can convert
                // to TResult.
                converter = TypeDescriptor.GetConverter(value);
                if (converter != null && converter.CanConvertTo(typeof(TResult)))
                {
                    result = (TResult)converter.ConvertTo(value, typeof(TResult));
                    return;
                }
            }
            catch (Exception ex)
            {
                temp = ex;
            }
            // Reached when no stage applies or one throws; a thrown exception becomes the inner
            // exception, otherwise the inner exception is null.
            exception = new InvalidCastException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_Get_CannotConvertValue, value.GetType(), typeof(TResult)), temp);
        }

        /// <summary>
        ///   Gets the value of the specified column (<paramref name="ordinal">given</paramref> as an integer)
        ///   as a Boolean (converts using <seealso cref="Convert.ToBoolean(object)"/>.
        /// </summary>
        /// <param name="ordinal">
        ///   The <see cref="Member">member</see> whose value to get.
        /// </param>
        /// <returns>
        ///   The value of the specified member, as a boolean value.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        ///   This reader is already closed.
        ///   OR, there is no object accessible at the moment.
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">
        ///   The ordinal number (index) is wrong (&gt; 0, &lt; <c>FieldCount</c>).
        /// </exception>
        public override bool GetBoolean(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetBoolean"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetBoolean"));

            bool result;
            Exception exception;

            // A stored value that is neither a bool nor convertible to one surfaces here as the
            // InvalidCastException built by the private Get.
            this.Get<bool>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override byte GetByte(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetByte"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetByte"));

            byte result;
            Exception exception;

            this.Get<byte>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            Exception exception;
            object obj;

            // Reads the raw value as object, so the private Get still enforces the closed,
            // current-object and ordinal checks and no conversion takes place.
            this.Get<object>(ordinal, out exception, out obj);

            if (exception != null)
                throw exception;

            // A null member reads as zero bytes.
            if (obj == null)
                return 0;

            byte[] bytes = obj as byte[];
            if (bytes != null)
            {
                // An offset at or past the end returns 0 rather than throwing.
                if (dataOffset >= bytes.Length)
                    return 0;

                // Copies no more than what remains after the offset; with 10 stored bytes, offset
                // 4 and length 100, 6 bytes are copied and 6 is returned.
                int count = (int)Math.Min(length, bytes.Length - dataOffset);
                Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
                return count;
            }

            // Any value that is not a byte array is serialized with BinaryFormatter, and its bytes
            // are returned from dataOffset onward; this requires a serializable value.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);

                stream.Position = dataOffset;

                return stream.Read(buffer, bufferOffset, length); 
            }
        }

        public override char GetChar(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetChar"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetChar"));

            char result;
            Exception exception;

            this.Get<char>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetChars"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetChars"));

            string value;
            Exception exception;

            // Non-string values go through the same conversion chain first, so an int 42 is read
            // as the characters of "42".
            this.Get<string>(ordinal, out exception, out value);

            if (exception != null)
                throw exception;

            if (value == null || dataOffset >= value.Length)
                return 0;

            // For "Hello" with offset 1 and length 10, 4 characters ("ello") are copied and 4 is
            // returned.
            int result = (int)Math.Min(length, value.Length - dataOffset);
            value.CopyTo((int)dataOffset, buffer, bufferOffset, result);

            return result;
        }

        public override string GetDataTypeName(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetDataTypeName"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetDataTypeName"));

            int fieldCount = (this.Members == null ? -1 : this._members.Count);
            if (ordinal < 0 || ordinal > fieldCount)
                throw new ArgumentOutOfRangeException("ordinal");

            // Reports the CLR full name of the unwrapped field type, such as "System.String", not
            // a database type name.
            return GetFieldType(ordinal).FullName;
        }

        public override DateTime GetDateTime(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetDateTime"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetDateTime"));

            DateTime result;
            Exception exception;

            this.Get<DateTime>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override decimal GetDecimal(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetDecimal"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetDecimal"));

            decimal result;
            Exception exception;

            this.Get<decimal>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override double GetDouble(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetDouble"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetDouble"));

            double result;
            Exception exception;

            this.Get<double>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override IEnumerator GetEnumerator()
        {
            // Each call creates a new enumerator bound to this reader.
            return new BusinessObjectEnumerator<TBusinessObject>(this);
        }

        public override Type GetFieldType(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetFieldType"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetFieldType"));

            int fieldCount = (this.Members == null ? -1 : this._members.Count);
            if (ordinal < 0 || ordinal > fieldCount)
                throw new ArgumentOutOfRangeException("ordinal");

            Member member = this._members[ordinal];
            // Any member that is not a field is treated as a property.
            Type type = (member.MemberInfo.MemberType == MemberTypes.Field ? (member.MemberInfo as FieldInfo).FieldType
                        : (member.MemberInfo as PropertyInfo).PropertyType );

            // Value-holder members report the type they hold instead of the holder type, so
            // columns show the business type rather than the wrapper.
            if (typeof(IValueHolder).IsAssignableFrom(type))
            {
                Type valueHolderType = typeof(ValueHolderBase<BusinessObject>).GetGenericTypeDefinition();
                
                // Walks up the base types until it reaches a generic type built from
                // ValueHolderBase<>, or stops at object.
                while (type != typeof(object)
                    && (!type.IsGenericType || (type.GetGenericTypeDefinition() != valueHolderType)))
                    type = type.BaseType;

                // On a match the first generic argument is the held type; if the walk reached
                // object, the reported type is object.
                if (type.IsGenericType)
                    type = type.GetGenericArguments()[0];
            }

            return type;
        }

        public override float GetFloat(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetFloat"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetFloat"));

            float result;
            Exception exception;

            this.Get<float>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override Guid GetGuid(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetGuid"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetGuid"));

            Guid result;
            Exception exception;

            this.Get<Guid>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override short GetInt16(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetInt16"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetInt16"));

            short result;
            Exception exception;

            this.Get<short>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override int GetInt32(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetInt32"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetInt32"));

            int result;
            Exception exception;

            this.Get<int>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override long GetInt64(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetInt64"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetInt64"));

            long result;
            Exception exception;

            this.Get<long>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override string GetName(int ordinal)
        {
            // Does not check IsClosed or the current object, so names can be read without a
            // current row.
            IList<Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member> members = this.Members;

            // A name is only available for ordinals 0 to count - 1.
            if (ordinal < 0 || ordinal >= members.Count)
                throw new ArgumentOutOfRangeException("ordinal");

            return members[ordinal].Name;
        }

        public override int GetOrdinal(string name)
        {
            // Without a member list every name is unknown, so -1 is returned.
            if (this.Members == null)
                return -1;

            // Upper-casing normalizes the cache key; the match below is case-insensitive anyway,
            // so casing never changes the result.
            name = name.ToUpperInvariant();

            if (this._indexForMemberName.ContainsKey(name))
                return this._indexForMemberName[name];

            // Matches either the member's Name or its Alias, ordinal and case-insensitive, and
            // returns the first member in list order that matches.
            int index
                = this._members.FindIndex(delegate (Member member) {
                    return String.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase)
                        || String.Equals(member.Alias, name, StringComparison.OrdinalIgnoreCase);
                    });

            // Misses are not cached, so every lookup of an unknown name searches the list again.
            if (index > -1)
                this._indexForMemberName.Add(name, index);

            return index;
        }

        public override DataTable GetSchemaTable()
        {
            // The cached table is returned as is; Class assignment is what clears it.
            if (this._schema != null)
                return this._schema;

            this._schema = new DataTable("Schema");
            this._schema.Locale = CultureInfo.InvariantCulture;
            
            DataColumn aliasColumn = this._schema.Columns.Add("Alias", typeof(string));
            DataColumn declaringClassColumn = this._schema.Columns.Add("DeclaringClass", typeof(string));
            DataColumn isAliasedColumn = this._schema.Columns.Add("IsAliased", typeof(bool));
            DataColumn isConvertToLocalTimeColumn = this._schema.Columns.Add("IsConvertToLocalTime", typeof(bool));
            DataColumn isKeyColumn = this._schema.Columns.Add("IsKey", typeof(bool));
            DataColumn isLazyLoadableColumn = this._schema.Columns.Add("IsLazyLoadable", typeof(bool));
            DataColumn isParentSideColumn = this._schema.Columns.Add("IsParentSide", typeof(bool));
            DataColumn isRelationalColumn = this._schema.Columns.Add("IsRelational", typeof(bool));
            DataColumn memberNameColumn = this._schema.Columns.Add("MemberName", typeof(string));
            DataColumn memberTypeColumn = this._schema.Columns.Add("MemberType", typeof(string));
            DataColumn ordinalColumn = this._schema.Columns.Add("Ordinal", typeof(int));

            int index = 0;
            foreach (Member member in this.Members)
            {
                DataRow row = this._schema.NewRow();
                // Empty and null aliases both become DBNull, so IsAliased below is true only for a
                // non-empty alias.
                row[aliasColumn] = (member.Alias != null && member.Alias.Length > 0 ? (object)member.Alias : DBNull.Value);
                row[declaringClassColumn] = member.DeclaringType.FullName;
                row[isAliasedColumn] = (row[aliasColumn] != DBNull.Value);
                row[isConvertToLocalTimeColumn] = member.ConvertToLocalTime;
                row[isKeyColumn] = member.IsKey;
                row[isLazyLoadableColumn] = member.IsLazyLoadable;
                row[isParentSideColumn] = member.IsParentSide;
                row[isRelationalColumn] = member.IsRelational;
                row[memberNameColumn] = member.Name;

                MemberInfo info = member.MemberInfo;
                // Same unwrapping as GetFieldType, so MemberType matches what GetFieldType and
                // GetDataTypeName report for that ordinal.
                Type type = (info.MemberType == MemberTypes.Field ? (info as FieldInfo).FieldType
                            : (info as PropertyInfo).PropertyType);
                if (typeof(IValueHolder).IsAssignableFrom(type))
                {
                    Type valueHolderType = typeof(ValueHolderBase<BusinessObject>).GetGenericTypeDefinition();

                    while (type != typeof(object)
                        && (!type.IsGenericType || type.GetGenericTypeDefinition() != valueHolderType))
                        type = type.BaseType;

                    if (type.IsGenericType)
                        type = type.GetGenericArguments()[0];
                }

                row[memberTypeColumn] = type.FullName;
                // The ordinal counts in the same order as Members, so row n describes the column
                // that Get(n) reads.
                row[ordinalColumn] = index++;
                this._schema.Rows.Add(row);
            }

            return this._schema;
        }

        public override string GetString(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetString"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetString"));

            string result;
            Exception exception;

            this.Get<string>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
            }

        public override object GetValue(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetValue"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetValue"));

            object result;
            Exception exception;

            this.Get<object>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            return result;
        }

        public override int GetValues(object[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "GetValues"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "GetValues"));

            // Fills only as many slots as both the array and the member list allow; with an array
            // of 3 and 5 members, slots 0 to 2 are filled and 3 is returned.
            int result = Math.Min(values.Length, this.Members.Count);

            for (int i = 0; i < result; i++)
            {
                object value;

                // A slot whose read fails keeps its previous content, but it still counts toward
                // the returned number.
                if (this.TryGet<object>(i, out value))
                    values[i] = value;
            }

            return result;
        }

        public override bool IsDBNull(int ordinal)
        {
            if (this.IsClosed)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "IsDBNull"));

            if (this.CurrentBusinessObject == null)
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "IsDBNull"));

            object result;
            Exception exception;

            this.Get<object>(ordinal, out exception, out result);

            if (exception != null)
                throw exception;

            // Null and DBNull.Value are both treated as missing values.
            return (result == null || result == DBNull.Value);
        }

        public override bool NextResult()
        {
            // There is only one result set, so this never advances.
            return false;
        }

        /// <summary>
        ///   For this class, always returns 0 (zero).
        /// </summary>
        public override int RecordsAffected
        {
            // A reader over objects changes no records.
            get { return 0; }
        }

        public override object this[string name]
        {
            get
            {
                if (this.IsClosed)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "this"));

                if (this.CurrentBusinessObject == null)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "this"));

                // Name lookup uses the same Name-or-Alias matching and cache as GetOrdinal.
                int ordinal = GetOrdinal(name);
                // An unknown name raises InvalidOperationException rather than the
                // IndexOutOfRangeException that ADO.NET readers often use.
                if (ordinal == -1)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.NoSuchMember, this.Class.EntityType.Name, name));

                Exception exception;
                object result;

                this.Get<object>(ordinal, out exception, out result);

                if (exception != null)
                    throw exception;

                return result;
            }
        }

        public override object this[int ordinal]
        {
            get
            {
                if (this.IsClosed)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.SBOR_ReaderClosed, "this"));

                if (this.CurrentBusinessObject == null)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Res.DbBOR_NoDataAvailable, "this"));

                Exception exception;
                object result;

                // Values are returned unconverted; an out-of-range ordinal surfaces as
                // ArgumentOutOfRangeException from the private Get.
                this.Get<object>(ordinal, out exception, out result);

                if (exception != null)
                    throw exception;

                return result;
            }
        }

        IEnumerator<TBusinessObject> IEnumerable<TBusinessObject>.GetEnumerator()
        {
            // The as cast yields null unless the object returned by GetEnumerator also implements
            // IEnumerator<TBusinessObject>.
            return this.GetEnumerator() as IEnumerator<TBusinessObject>;
        }
    }

}
