/*
 * Keeps a snapshot of named field values, each paired with conversion options, and decides whether
 * two snapshots hold the same data. Equals checks that the counts match, then walks this record's
 * keys and passes each pair of values to the static Compare. Compare picks a rule from the first
 * value's runtime type: dates must be within one second, byte arrays are compared element by
 * element, Expression values use their own equality, strings get XML-aware matching, and
 * enumerations are matched against names or underlying numbers. With throwOnConflict set, most
 * mismatches raise ConcurrencyException naming the property and both values instead of returning
 * false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Text;
using Microsoft.XmlDiffPatch;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Query;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    [Serializable]
    public class BusinessObjectRecord
    {
        #region Private struct definition
        /// <summary>
        /// Binds a stored value to the ConversionOptions that govern its comparison; below, only
        /// ConversionOptions.Utc is tested, and only for dates.
        /// </summary>
        [Serializable]
        private struct Pair
        {
            /// <summary>
            /// Chains to the default constructor so the struct's auto-property backing fields are
            /// assigned before the setters run, which C# requires in struct constructors.
            /// </summary>
            public Pair(object value, ConversionOptions conversionOptions)
                : this()
            {
                Value = value;
                ConversionOptions = conversionOptions;
            }

            public object Value { get; set; }
            public ConversionOptions ConversionOptions { get; set; }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Keyed by property name with the default string comparer, so keys are case-sensitive;
        /// comparison walks this map and Serialize writes it as it stands.
        /// </summary>
        private Dictionary<string, Pair> _values;
        #endregion

        #region Constructors
        public BusinessObjectRecord()
        {
            _values = new Dictionary<string, Pair>();
        }
        #endregion

        #region Public properties and indexers
        public bool IsEmpty
        {
            get { return _values.Count == 0; }
        }

        /// <summary>
        /// Both accessors need the key to exist: the getter throws KeyNotFoundException otherwise,
        /// and the setter reads the current entry to keep its ConversionOptions, so a new key must
        /// be added through Add first.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return _values[key].Value;
            }
            set
            {
                _values[key] = new Pair(value, _values[key].ConversionOptions);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already present; the options given
        /// here stay with the entry when the indexer later replaces the value.
        /// </summary>
        public void Add(string key, object value, ConversionOptions options)
        {
            _values.Add(key, new Pair(value, options));
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        #endregion

        #region Public methods
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BusinessObjectRecord);
        }

        public bool Equals(BusinessObjectRecord record)
        {
            return Equals(record, false);
        }

        /// <summary>
        /// Returns false for a null record or a different count, and true when both are empty. With
        /// equal counts, each key of this record is looked up in the other, and a key missing there
        /// returns false. The first property that fails ends the loop.
        /// </summary>
        public bool Equals(BusinessObjectRecord record, bool throwOnConflict)
        {
            if (record == null)
                return false;

            if (IsEmpty && record.IsEmpty)
                return true;

            if (_values.Count != record._values.Count)
                return false;

            foreach (string property in _values.Keys)
            {
                // Only this record's ConversionOptions are passed, so the other record's options
                // never affect the result.
                if (!record._values.ContainsKey(property) || !Compare(property, _values[property].Value, record._values[property].Value, _values[property].ConversionOptions, throwOnConflict))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares two values of a property without raising ConcurrencyException: a conflict
        /// returns false.
        /// </summary>
        internal static bool Compare(string property, object obj1, object obj2, ConversionOptions options)
        {
            return Compare(property, obj1, obj2, options, false);
        }

        /// <summary>
        /// Order matters: DateTime, byte[], Expression and string are tested on obj1 before the
        /// enum rules, and obj2's type is checked only inside each overload. When exactly one side
        /// is an enumeration, those branches return their result directly and never raise
        /// ConcurrencyException. All other cases fall to object.Equals, where two nulls match.
        /// </summary>
        internal static bool Compare(string property, object obj1, object obj2, ConversionOptions options, bool throwOnConflict)
        {
            if (obj1 is DateTime)
            {
                return Compare(property, (DateTime)obj1, obj2, options, throwOnConflict);
            }

            byte[] bytes = obj1 as byte[];
            if (bytes != null)
            {
                return Compare(property, bytes, obj2, throwOnConflict);
            }

            Expression expression = obj1 as Expression;
            if (expression != null)
            {
                return Compare(property, expression, obj2, throwOnConflict);
            }

            string string1 = obj1 as string;
            if (string1 != null)
            {
                return Compare(property, string1, obj2, throwOnConflict);
            }

            if (obj1 != null && obj2 != null)
            {
                Type type1 = obj1.GetType();
                Type type2 = obj2.GetType();
                // Example: obj1 is a boxed enum value with underlying type int and number 1. An
                // int 1 in obj2 matches after obj1 is converted to int, but a long 1 does not,
                // because Int32.Equals rejects a boxed Int64. A string obj2 is parsed by name
                // instead, and Enum.Parse throws ArgumentException for an unknown name.
                if (type1.IsEnum != type2.IsEnum)
                {
                    if (type1.IsEnum)
                    {
                        string1 = obj2 as string;
                        if (string1 != null)
                        {
                            obj2 = Enum.Parse(type1, string1);
                            return obj2.Equals(obj1);
                        }
                        else
                        {
                            return Convert.ChangeType(obj1, Enum.GetUnderlyingType(type1), CultureInfo.InvariantCulture).Equals(obj2);
                        }
                    }
                    else
                    {
                        return Convert.ChangeType(obj2, Enum.GetUnderlyingType(type2), CultureInfo.InvariantCulture).Equals(obj1);
                    }
                }
            }

            // Boxed values of different numeric types are unequal here, so 1 against 1L counts as
            // a conflict.
            if (!object.Equals(obj1, obj2))
            {
                // A null side is shown as <<null>> in the conflict message.
                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                            property, obj1 == null ? "<<null>>" : obj1, obj2 == null ? "<<null>>" : obj2));
                else
                    return false;
            }
            else
                return true;
        }

        /// <summary>
        /// A null or non-date obj is always a conflict. Otherwise the dates match when they are at
        /// most 10,000,000 ticks apart, which is one second at 100 nanoseconds a tick. For example,
        /// 12:00:00.4 against 12:00:01.3 differs by 0.9 s and matches; against 12:00:01.5 it
        /// differs by 1.1 s and returns false without throwing.
        /// </summary>
        internal static bool Compare(string property, DateTime value, object obj, ConversionOptions options, bool throwOnConflict)
        {
            if (obj == null || !(obj is DateTime))
            {
                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                        property, value, obj == null ? "<<null>>" : obj));
                else
                    return false;
            }
            else
            {
                if (options == ConversionOptions.Utc)
                {
                    // ToUniversalTime treats Local and Unspecified values as local time and leaves
                    // Utc values as they are, so a Utc value and a Local value for the same
                    // instant match.
                    return Math.Abs(value.ToUniversalTime().Ticks - ((DateTime)obj).ToUniversalTime().Ticks) <= 10000000L;
                }
                else
                {
                    // Raw ticks ignore DateTimeKind, so equal clock readings match even when one
                    // value is Utc and the other Local.
                    return Math.Abs(value.Ticks - ((DateTime)obj).Ticks) <= 10000000L;
                }
            }
        }

        /// <summary>
        /// A null or non-array obj, or a length difference, raises the conflict when requested; a
        /// single differing byte only returns false. Two empty arrays match.
        /// </summary>
        internal static bool Compare(string property, byte[] bytes, object obj, bool throwOnConflict)
        {
            byte[] bytes1 = obj as byte[];
            if (bytes1 == null)
            {
                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                        property, bytes, obj == null ? "<<null>>" : obj));
                return false;
            }

            if (bytes.Length != bytes1.Length)
            {
                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                        property, bytes, bytes1));
                return false;
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                if (!object.Equals(bytes[i], bytes1[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any non-Expression obj, including null, is a conflict; otherwise the result is whatever
        /// Expression.Equals decides.
        /// </summary>
        internal static bool Compare(string property, Expression expression, object obj, bool throwOnConflict)
        {
            Expression expression1 = obj as Expression;
            if (expression1 == null)
            {
                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                        property, expression, obj == null ? "<<null>>" : obj));
                return false;
            }

            return expression.Equals(expression1);
        }

        /// <summary>
        /// When obj is an enumeration, string1 is parsed as one of its names; Enum.Parse is
        /// case-sensitive in this form and throws ArgumentException for an unknown name. Any other
        /// non-string obj, including null, is a conflict.
        /// </summary>
        internal static bool Compare(string property, string string1, object obj, bool throwOnConflict)
        {
            string string2 = obj as string;

            if (string2 == null)
            {
                if (obj != null && obj.GetType().IsEnum)
                {
                    return Enum.Parse(obj.GetType(), string1).Equals(obj);
                }

                if (throwOnConflict)
                    throw new ConcurrencyException(
                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingValues,
                        property, string1, obj == null ? "<<null>>" : obj));

                return false;
            }

            // The XML path is taken only when both strings contain xmlns, checked ordinally and
            // case-sensitively; other strings go straight to plain equality.
            if (string1.Contains("xmlns") && string2.Contains("xmlns"))
            {
                // Only XmlException from LoadXml is caught, so text that is not well-formed XML
                // falls through to plain string equality, while a ConcurrencyException thrown
                // inside still propagates.
                try
                {
                    XmlDocument document1 = new XmlDocument();
                    XmlDocument document2 = new XmlDocument();
                    document1.LoadXml(string1);
                    document2.LoadXml(string2);

                    // Child order, comments, whitespace, namespace prefixes and the XML
                    // declaration are ignored, so <a xmlns='u'><b/><c/></a> and <a
                    // xmlns='u'><c/><b/></a> match.
                    XmlDiffOptions xmlOptions = XmlDiffOptions.IgnoreChildOrder | XmlDiffOptions.IgnoreComments | XmlDiffOptions.IgnoreWhitespace | XmlDiffOptions.IgnorePrefixes | XmlDiffOptions.IgnoreXmlDecl;

                    // The diffgram is written into builder so that the conflict message can show
                    // what differs.
                    StringBuilder builder = new StringBuilder();
                    using (StringWriter sw = new StringWriter(builder, CultureInfo.InvariantCulture))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(sw))
                        {
                            XmlDiff diff = new XmlDiff(xmlOptions);
                            if (!diff.Compare(document1, document2, writer))
                            {
                                if (throwOnConflict)
                                    throw new ConcurrencyException(
                                        String.Format(CultureInfo.CurrentUICulture, Foundation.Properties.Resources.BusinessObjectRecord_ConflictingXml,
                                            property, builder.ToString()));

                                return false;
                            }
                            else
                                return true;
                        }
                    }
                }
                catch (XmlException)
                {
                }
            }

            // Ordinal, case-sensitive comparison.
            return string1.Equals(string2);
        }

        #endregion

        #region Other public members
        /// <summary>
        /// Returns the dictionary's live key collection, so keys added later with Add appear in it.
        /// </summary>
        public System.Collections.Generic.ICollection<string> Properties
        {
            get
            {
                return _values.Keys;
            }
        }

        /// <summary>
        /// Writes only the values map with BinaryFormatter, so every stored value must itself be
        /// serializable; writing starts at the stream's current position.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, _values);
        }

        #endregion
    }
}
