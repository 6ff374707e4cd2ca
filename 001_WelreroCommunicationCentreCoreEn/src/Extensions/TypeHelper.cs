using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Reflection helpers: finds, reads and writes the properties and fields of business objects and
    /// converts values between a member's type and a stored value.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// True for a type stored in one column: primitives, enums, strings, decimals, dates, times and
        /// Guids, or a nullable of one of them.
        /// </summary>
        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        /// <summary>
        /// The display text of an enum member from the Enums resource (key "Enum_Member"), or the
        /// member name when the resource has none.
        /// </summary>
        public static string LocalizeEnum(string enumName, string memberName)
        {
            return global::Welrero.CommunicationCentre.Enums.ResourceManager.GetString(enumName + "_" + memberName, CultureInfo.CurrentUICulture) ?? memberName;
        }

        /// <summary>
        /// The property or field of the type (or of a base type) with the given name, the most derived
        /// first; non-public members too unless publicOnly. When there is none, throws
        /// MissingMemberException or, with throwIfNotFound false, returns null.
        /// </summary>
        public static MemberInfo GetMemberInfo(this Type type, string memberName, bool throwIfNotFound = true, bool publicOnly = false)
        {
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            if (!publicOnly)
            {
                flags |= BindingFlags.NonPublic;
            }
            for (Type current = type; current != null; current = current.BaseType)
            {
                MemberInfo[] members = current.GetMember(memberName, MemberTypes.Property | MemberTypes.Field, flags);
                if (members.Length > 0)
                {
                    return members[0];
                }
            }
            if (throwIfNotFound)
            {
                throw new MissingMemberException(type.FullName, memberName);
            }
            return null;
        }

        public static Type GetMemberType(this MemberInfo memberInfo)
        {
            switch (memberInfo)
            {
                case PropertyInfo property:
                    return property.PropertyType;
                case FieldInfo field:
                    return field.FieldType;
                default:
                    throw new ArgumentException("Not a property or field: " + memberInfo, nameof(memberInfo));
            }
        }

        /// <summary>
        /// The value of the property or field on obj; obj is null for a static member.
        /// </summary>
        public static object GetValue(this MemberInfo memberInfo, object obj)
        {
            switch (memberInfo)
            {
                case PropertyInfo property:
                    return property.GetValue(obj, null);
                case FieldInfo field:
                    return field.GetValue(obj);
                default:
                    throw new ArgumentException("Not a property or field: " + memberInfo, nameof(memberInfo));
            }
        }

        /// <summary>
        /// Converts the value to the member's type (see TransformValue) and stores it in the property
        /// or field on obj.
        /// </summary>
        public static void SetValue(this MemberInfo memberInfo, object obj, object value, ConversionOptions options)
        {
            value = memberInfo.GetMemberType().TransformValue(value, options);
            switch (memberInfo)
            {
                case PropertyInfo property:
                    property.SetValue(obj, value, null);
                    break;
                case FieldInfo field:
                    field.SetValue(obj, value);
                    break;
                default:
                    throw new ArgumentException("Not a property or field: " + memberInfo, nameof(memberInfo));
            }
        }

        public static bool IsStatic(MemberInfo memberInfo)
        {
            switch (memberInfo)
            {
                case FieldInfo field:
                    return field.IsStatic;
                case PropertyInfo property:
                    return (property.GetGetMethod(true) ?? property.GetSetMethod(true)).IsStatic;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The type with the given (full or assembly-qualified) name from any assembly loaded in the
        /// current application domain, or null.
        /// </summary>
        public static Type FindTypeInCurrentDomain(string typeName)
        {
            Type result = Type.GetType(typeName, false);
            if (result == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    result = assembly.GetType(typeName, false);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a stored value (null or DBNull give null) to the given type or the type a nullable
        /// wraps: enums from names or numbers, Guids from text or bytes, XML nodes from text, others
        /// through IConvertible. Dates follow the options as read from the store.
        /// </summary>
        public static object TransformValue(this Type type, object value, ConversionOptions options)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            object result;
            if (target.IsInstanceOfType(value))
            {
                result = value;
            }
            else if (target.IsEnum)
            {
                result = value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            }
            else if (target == typeof(Guid))
            {
                result = value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            }
            else if (typeof(XmlNode).IsAssignableFrom(target))
            {
                var document = new XmlDocument();
                document.LoadXml(value.ToString());
                result = target.IsInstanceOfType(document) ? (XmlNode)document : document.DocumentElement;
            }
            else if (target == typeof(DateTimeOffset) && value is DateTime dateTime)
            {
                result = new DateTimeOffset(dateTime);
            }
            else if (target == typeof(TimeSpan))
            {
                result = TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            else
            {
                result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }

            if (result is DateTime date)
            {
                if ((options & ConversionOptions.ConvertToLocalTime) != 0)
                {
                    result = date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    result = SetKind(date, options);
                }
            }
            else if (result is DateTimeOffset offset && (options & ConversionOptions.ConvertToLocalTime) != 0)
            {
                result = offset.ToLocalTime();
            }
            return result;
        }

        /// <summary>
        /// Converts a member's value to the value stored in a column of the given type: DBNull for
        /// null, text for string and XML columns, a Guid for Guid columns, else the column's CLR type.
        /// Dates follow the options as written to the store.
        /// </summary>
        public static object Transform(this object value, DbType dbType, ConversionOptions options)
        {
            if (value == null || value == DBNull.Value)
            {
                return DBNull.Value;
            }
            if (value is DateTime date)
            {
                value = (options & ConversionOptions.ConvertToLocalTime) != 0
                    ? (date.Kind == DateTimeKind.Utc ? date : date.ToUniversalTime())
                    : SetKind(date, options);
            }
            else if (value is DateTimeOffset offset && (options & ConversionOptions.ConvertToLocalTime) != 0)
            {
                value = offset.ToUniversalTime();
            }

            switch (dbType)
            {
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.Xml:
                    return value is XmlNode node ? node.OuterXml : Convert.ToString(value, CultureInfo.InvariantCulture);
                case DbType.Guid:
                    return value is Guid ? value : value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
                case DbType.Binary:
                case DbType.Object:
                    return value;
                case DbType.Time:
                    return value is TimeSpan ? value : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
                default:
                    Type clrType = GetClrType(dbType);
                    return clrType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, clrType, CultureInfo.InvariantCulture);
            }
        }

        private static DateTime SetKind(DateTime date, ConversionOptions options)
        {
            if (date.Kind == DateTimeKind.Unspecified)
            {
                if ((options & ConversionOptions.AssumeLocalTime) != 0)
                {
                    return DateTime.SpecifyKind(date, DateTimeKind.Local);
                }
                if ((options & ConversionOptions.Utc) != 0)
                {
                    return DateTime.SpecifyKind(date, DateTimeKind.Utc);
                }
            }
            return date;
        }

        private static Type GetClrType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Boolean: return typeof(bool);
                case DbType.Byte: return typeof(byte);
                case DbType.SByte: return typeof(sbyte);
                case DbType.Int16: return typeof(short);
                case DbType.Int32: return typeof(int);
                case DbType.Int64: return typeof(long);
                case DbType.UInt16: return typeof(ushort);
                case DbType.UInt32: return typeof(uint);
                case DbType.UInt64: return typeof(ulong);
                case DbType.Single: return typeof(float);
                case DbType.Double: return typeof(double);
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric: return typeof(decimal);
                case DbType.DateTimeOffset: return typeof(DateTimeOffset);
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2: return typeof(DateTime);
                default: return typeof(object);
            }
        }
    }
}
