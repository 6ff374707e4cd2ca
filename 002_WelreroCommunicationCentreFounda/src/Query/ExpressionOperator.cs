/*
 * Evaluates query conditions and functions against in-memory values. Each instance wraps one
 * ExpressionOperators value, and since the constructor is private, outside code can only use the
 * shared static instances handed out by the properties. CheckForConformity unwraps XPath items to
 * their typed values, derives an array, a collection and a string view of the right-hand side, and
 * dispatches to a Check method that returns a boolean. ApplyFunction dispatches to an Apply method
 * that produces a new value such as a count, an XPath selection or part of a date. Invalid operand
 * types raise InvalidExpressionException.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    [Serializable]
    public class ExpressionOperator
    {
        private ExpressionOperator(ExpressionOperators op)
        {
            Operator = op;
        }

        /// <summary>
        /// Checks the supplied values for conformity, based upon the value of the ExpressionOperator
        /// </summary>
        /// <param name="leftHandSideValue">The left hand side value</param>
        /// <param name="rightHandSideValue">The right hand side value</param>
        /// <returns>Returns TRUE if the supplied values conform to the ExpressionOperator</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Refactoring this code will introduce a performance penalty, in many cases.")]
        public bool CheckForConformity(object leftHandSideValue, object rightHandSideValue)
        {
            // An XPathItem on either side is replaced by its TypedValue before any check, so a
            // node selected by ExtractSingleValue compares as its content, not as a navigator.
            if (leftHandSideValue is XPathItem)
            {
                leftHandSideValue = ((XPathItem)leftHandSideValue).TypedValue;
            }
            var xpathRhs = rightHandSideValue as XPathItem;
            if (xpathRhs != null)
            {
                rightHandSideValue = xpathRhs.TypedValue;
            }
            // These are three views of the same right-hand value, and each is null when the value
            // is not of that type: Between and NotBetween read the array, In and NotIn the
            // collection, Matches and DoesNotMatch the string. A string is also IEnumerable, so In
            // with "abc" on the right looks for the left value among the chars 'a', 'b' and 'c'.
            var boundsValue = rightHandSideValue as IComparable[];
            var enumerableValue = rightHandSideValue as IEnumerable;
            var patternValue = rightHandSideValue as string;

            switch (Operator)
            {
                case ExpressionOperators.Between:
                    return CheckBetween(leftHandSideValue, boundsValue);
                case ExpressionOperators.DoesNotMatch:
                    return CheckDoesNotMatch(leftHandSideValue, patternValue);
                case ExpressionOperators.Exists:
                    return CheckExists(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.GreaterThan:
                    return CheckGreaterThan(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.GreaterThanOrEqual:
                    return CheckGreaterThanOrEqual(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.In:
                    return CheckIn(leftHandSideValue, enumerableValue);
                case ExpressionOperators.Is:
                    return CheckIs(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.IsNot:
                    return CheckIsNot(leftHandSideValue, rightHandSideValue);
                // IsNotNull and IsNull look only at the left value; the right value is ignored.
                case ExpressionOperators.IsNotNull:
                    return (leftHandSideValue != null);
                case ExpressionOperators.IsNull:
                    return (leftHandSideValue == null);
                case ExpressionOperators.LessThan:
                    return CheckLessThan(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.LessThanOrEqual:
                    return CheckLessThanOrEqual(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.Like:
                    return CheckLike(leftHandSideValue, rightHandSideValue);
                case ExpressionOperators.Matches:
                    return CheckMatches(leftHandSideValue, patternValue);
                case ExpressionOperators.NotBetween:
                    return CheckNotBetween(leftHandSideValue, boundsValue);
                case ExpressionOperators.NotIn:
                    return CheckNotIn(leftHandSideValue, enumerableValue);
                case ExpressionOperators.NotLike:
                    return CheckNotLike(leftHandSideValue, rightHandSideValue);
                // And, Or, Not, Xor, OrderBy and function operators such as Count or Truncate are
                // not conditions and reach this branch.
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not a supported ExpressionOperator type", Operator));

            }
        }

        private static bool CheckBetween(object leftHandSideValue, IComparable[] bounds)
        {
            // A null left value lies outside every range here, and NotBetween also returns false
            // for it, so the two are not negations of each other for null.
            if (leftHandSideValue == null)
            {
                return false;
            }
            var comparable = leftHandSideValue as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("Between Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", leftHandSideValue.GetType().FullName);
            }
            // bounds[0] is the lower end and bounds[1] the upper end, and bounds[2] is a boxed
            // bool choosing inclusive (true) or exclusive (false) ends. For example, 5 with {1, 5,
            // true} passes both 5 >= 1 and 5 <= 5, so the result is true; with {1, 5, false} the
            // test 5 < 5 fails, so the result is false.
            return (bool)bounds[2] ? (comparable.CompareTo(bounds[0]) >= 0) && (comparable.CompareTo(bounds[1]) <= 0) : (comparable.CompareTo(bounds[0]) > 0) && (comparable.CompareTo(bounds[1]) < 0);
        }

        private static bool CheckDoesNotMatch(object leftHandSideValue, string pattern)
        {
            if (pattern == null)
            {
                throw new InvalidExpressionException("DoesNotMatch Expression is invalid: right hand side value does not evaluate to String");
            }
            // A null left value has nothing to match, so it counts as not matching and gives true,
            // where Matches gives false. The pattern is a .NET regular expression searched
            // anywhere in the text, not anchored to the whole string.
            return ((leftHandSideValue == null) || !Regex.IsMatch(leftHandSideValue.ToString(), pattern));
        }

        private static bool CheckExists(object leftHandSideValue, object rightHandSideValue)
        {
            // Exists treats the left value as a collection and returns true as soon as one element
            // qualifies; a null on either side gives false.
            if ((leftHandSideValue == null) || (rightHandSideValue == null))
            {
                return false;
            }
            // A left value that is not a collection is an error rather than false.
            var enumerableValue = leftHandSideValue as IEnumerable;
            if (enumerableValue == null)
            {
                throw new InvalidExpressionException("Exists expression is invalid: left hand side value type ({0}) does not implement System.Collections.IEnumerable", leftHandSideValue.GetType().FullName);
            }
            var enumerator = enumerableValue.GetEnumerator();
            // What qualifies depends on the right value. A plain value must equal an element. A
            // value expression is evaluated for each element and compared with that element. Any
            // other expression is run as a condition on each element.
            var subQueryValue = rightHandSideValue as Expression;
            if (subQueryValue == null)
            {
                while (enumerator.MoveNext())
                {
                    if (ValuesAreEqual(enumerator.Current, rightHandSideValue))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (subQueryValue.IsValueExpression())
                {
                    while (enumerator.MoveNext())
                    {
                        // Elements that are not BusinessObject reach GetValue as null through the
                        // as cast, and the session always comes from the sub-query's own builder.
                        object rightvalue = subQueryValue.GetValue(enumerator.Current as BusinessObject, subQueryValue.Builder.Session);
                        if (ValuesAreEqual(enumerator.Current, rightvalue))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    while (enumerator.MoveNext())
                    {
                        // QueryType on the sub-query's builder must be set to each element's
                        // runtime type before its check runs, and the builder keeps the type of
                        // the last element visited after the loop ends.
                        subQueryValue.Builder.QueryType = enumerator.Current.GetType();
                        if (subQueryValue.CheckForConformity(enumerator.Current as BusinessObject, subQueryValue.Builder.Session))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static bool CheckGreaterThan(object value1, object value2)
        {
            // A null on either side makes the ordering comparisons false rather than throwing.
            // Only the left value must implement IComparable, and built-in CompareTo
            // implementations throw ArgumentException when the right value is of another type, so
            // a boxed int compared with a long fails.
            if ((value1 == null) || (value2 == null))
            {
                return false;
            }
            var comparable = value1 as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("GreaterThan Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", value1.GetType().FullName);
            }
            return (comparable.CompareTo(value2) > 0);
        }

        private static bool CheckGreaterThanOrEqual(object value1, object value2)
        {
            if ((value1 == null) || (value2 == null))
            {
                return false;
            }
            var comparable = value1 as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("GreaterThanOrEqual Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", value1.GetType().FullName);
            }
            // A CompareTo result of zero passes here, so 3 >= 3 is true; LessThanOrEqual below
            // does the same for <=.
            return (comparable.CompareTo(value2) >= 0);
        }

        private static bool CheckIn(object leftHandSideValue, IEnumerable enumerable)
        {
            // A missing or non-collection right value is an error rather than false, unlike the
            // ordering checks.
            if (enumerable == null)
            {
                throw new InvalidExpressionException("In Expression is invalid: right hand side value is missing or does not implement System.Collections.IEnumerable");
            }
            var enumerator = enumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The static object.Equals is used, so a null element matches a null left value
                // and no Equals is called on null; boxed values must share a type, so 1 is not
                // found among longs.
                if (Equals(enumerator.Current, leftHandSideValue))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CheckIs(object value1, object value2)
        {
            if ((value1 == null) && (value2 == null))
            {
                return true;
            }
            // Two nulls count as equal and a single null as unequal; otherwise value1's own Equals
            // decides, so boxed 1 and 1L differ.
            return (value1 == null) || (value2 == null) ? false : value1.Equals(value2);
        }

        private static bool CheckIsNot(object value1, object value2)
        {
            if ((value1 == null) && (value2 == null))
            {
                return false;
            }
            // This is the exact negation of CheckIs in every case, nulls included.
            return (value1 == null) || (value2 == null) || !value1.Equals(value2);
        }

        private static bool CheckLessThan(object value1, object value2)
        {
            if ((value1 == null) || (value2 == null))
            {
                return false;
            }
            var comparable = value1 as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("LessThan Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", value1.GetType().FullName);
            }
            return (comparable.CompareTo(value2) < 0);
        }

        private static bool CheckLessThanOrEqual(object value1, object value2)
        {
            if ((value1 == null) || (value2 == null))
            {
                return false;
            }
            var comparable = value1 as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("LessThanOrEqual Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", value1.GetType().FullName);
            }
            return (comparable.CompareTo(value2) <= 0);
        }

        private static bool CheckLike(object value1, object value2)
        {
            bool returnvalue = false;
            // A null on either side gives false, and CheckNotLike also gives false then, so Like
            // and NotLike are not negations of each other for nulls.
            if ((value1 == null) || (value2 == null))
            {
                returnvalue = false;
            }
            else
            {
                // Both sides are lowered with the current culture's casing rules, which makes the
                // match case-insensitive.
                string stringValue1 = value1.ToString().ToLower();
                string stringValue2 = value2.ToString().ToLower();

                // An empty pattern matches only an empty value.
                if ((string.IsNullOrEmpty(stringValue2)) && (!string.IsNullOrEmpty(stringValue1)))
                {
                    returnvalue = false;
                }
                else if ((string.IsNullOrEmpty(stringValue2)) && (string.IsNullOrEmpty(stringValue1)))
                {
                    returnvalue = true;
                }
                else
                {
                    // Regex metacharacters in the pattern are escaped first, so a literal dot
                    // stays literal; then the SQL-style wildcards are translated, with _ becoming
                    // . for one character and % becoming .* for any run. For example, "a_c%"
                    // becomes \Aa.c.*\z, which matches "abcdef" but not "ac".
                    var escapeCharacters = new Regex(@"\.|\$|\{|\(|\||\)|\*|\+|\?|\\|\[|\^");
                    // \A and \z anchor the pattern to the whole value, and Singleline lets . and
                    // .* cross line breaks.
                    var matcher = new Regex(@"\A" + escapeCharacters.Replace(stringValue2, ch => @"\" + ch).Replace('_', '.').Replace("%", ".*") + @"\z", RegexOptions.Singleline);
                    returnvalue = matcher.IsMatch(stringValue1);
                }
            }
            return returnvalue;
        }

        private static bool CheckMatches(object value, string pattern)
        {
            if (pattern == null)
            {
                throw new InvalidExpressionException("Matches Expression is invalid: right hand side value does not evaluate to String");
            }
            // A null value never matches.
            return ((value != null) && Regex.IsMatch(value.ToString(), pattern));
        }

        private static bool CheckNotBetween(object value, IComparable[] bounds)
        {
            if (value == null)
            {
                return false;
            }
            var comparable = value as IComparable;
            if (comparable == null)
            {
                throw new InvalidExpressionException("NotBetween Expression is invalid: left hand side value type ({0}) does not implement System.IComparable", value.GetType().FullName);
            }
            // For non-null values this is the negation of Between. With inclusive bounds {1, 5,
            // true}, the value 5 is inside, so the result is false; with exclusive {1, 5, false},
            // reaching the upper bound counts as outside, so 5 gives true.
            return (bool)bounds[2] ? comparable.CompareTo(bounds[0]) < 0 || comparable.CompareTo(bounds[1]) > 0 : comparable.CompareTo(bounds[0]) <= 0 || comparable.CompareTo(bounds[1]) >= 0;
        }

        private static bool CheckNotIn(object value, IEnumerable enumerable)
        {
            if (enumerable == null)
            {
                throw new InvalidExpressionException("NotIn Expression is invalid: right hand side value is missing or does not implement System.Collections.IEnumerable");
            }
            var enumerator = enumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The loop stops at the first equal element, and an empty collection makes every
                // value not in it, giving true.
                if (Equals(enumerator.Current, value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool CheckNotLike(object value1, object value2)
        {
            bool returnvalue = false;
            if ((value1 == null) || (value2 == null))
            {
                returnvalue = false;
            }
            else
            {
                string stringValue1 = value1.ToString().ToLower();
                string stringValue2 = value2.ToString().ToLower();
                // For non-null operands this is the negation of Like: an empty pattern gives true
                // for a non-empty value and false for an empty one.
                if ((string.IsNullOrEmpty(stringValue2)) && (!string.IsNullOrEmpty(stringValue1)))
                {
                    returnvalue = true;
                }
                else if ((string.IsNullOrEmpty(stringValue2)) && (string.IsNullOrEmpty(stringValue1)))
                {
                    returnvalue = false;
                }
                else
                {
                    var escapeCharacters = new Regex(@"\.|\$|\{|\(|\||\)|\*|\+|\?|\\|\[|\^");
                    var matcher = new Regex(@"\A" + escapeCharacters.Replace(stringValue2, ch => @"\" + ch).Replace('_', '.').Replace("%", ".*") + @"\z", RegexOptions.Singleline);
                    // The pattern is translated the same way as in CheckLike, and the match result
                    // is inverted.
                    returnvalue = !matcher.IsMatch(stringValue1);
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Applies the defined function, together with the supplied value
        /// </summary>
        /// <param name="value">the value to apply the function to</param>
        /// <param name="args">the value of the function's communtingArgument</param>
        /// <returns>A new value as a result of applying the function to the supplied value with the suppled function's communtingArgument</returns>
        public object ApplyFunction(object value, params object[] args)
        {
            // Function operators return a new value instead of a boolean; condition and logical
            // operators reach the default branch and throw.
            switch (Operator)
            {
                case ExpressionOperators.Count:
                    return ApplyCount(value);
                case ExpressionOperators.Extract:
                    return ApplyExtract(value, args);
                case ExpressionOperators.ExtractSingleValue:
                    return ApplyExtractSingleValue(value, args);
                case ExpressionOperators.Truncate:
                    return ApplyTruncate(value, args);
                default:
                    throw new InvalidExpressionException("Expression is invalid: '{0}' is unsupported", Operator);
            }
        }

        private static object ApplyCount(object value)
        {
            // A null input to a function yields null rather than an error or zero.
            if (value == null)
            {
                return null;
            }
            var valuesAsEnum = value as IEnumerable;
            if (!(value is IEnumerable))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of value in Count FunctionExpression. Count can only be applied to values of type IEnumerable");
            }
            // Counting walks the whole sequence, so a string is counted by its characters and an
            // XPath selection by its nodes; the result is a boxed int.
            var enumerator = valuesAsEnum.GetEnumerator();
            int count = 0;
            while (enumerator.MoveNext())
            {
                count++;
            }
            return count;
        }

        private static object ApplyExtract(object value, object[] args)
        {
            if (value == null)
            {
                return null;
            }
            // args[0] is the XPath, given as a string or a compiled XPathExpression. An optional
            // args[1] is a string[] of prefix and namespace pairs, so its length must be even. For
            // example, {"//a:item", new[] {"a", ns}} passes, while three arguments or a five-item
            // array are rejected.
            if ((args.Length >= 2) && ((!(args[1] is string[])) || (((string[])args[1]).Length % 2 != 0) || (args.Length > 2)))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong number of arguments in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }
            if (!typeof(IXPathNavigable).IsAssignableFrom(value.GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of value in Extract FunctionExpression. Extract can only be applied to values of type IXPathNavigable");
            }
            if (!typeof(string).IsAssignableFrom(args[0].GetType()) && !typeof(XPathExpression).IsAssignableFrom(args[0].GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of argument in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }

            XPathNavigator navigator = ((IXPathNavigable)value).CreateNavigator();
            XmlNamespaceManager nsManager = null;
            // A namespace manager is built only for a non-empty pair array; otherwise prefixes in
            // the XPath have nothing to resolve against.
            if ((args.Length == 2) && (args[1] is string[]) && (((string[])args[1]).Length != 0))
            {
                nsManager = ReadNameSpaces(args[1] as string[], navigator.NameTable);
            }

            if (typeof(string).IsAssignableFrom(args[0].GetType()))
            {
                if (nsManager == null)
                {
                    // Select returns an XPathNodeIterator, an IEnumerable that Count and Exists
                    // can walk.
                    return navigator.Select((string)args[0]);
                }
                return navigator.Select((string)args[0], nsManager);
            }
            if (typeof(XPathExpression).IsAssignableFrom(args[0].GetType()))
            {
                var xpExpr = args[0] as XPathExpression;
                if (nsManager != null)
                {
                    // SetContext changes the caller's XPathExpression object itself, so these
                    // namespaces stay attached to it after this call.
                    xpExpr.SetContext(nsManager);
                }

                return navigator.Select(xpExpr);
            }

            throw new InvalidExpressionException("Expression is invalid");
        }

        private static object ApplyExtractSingleValue(object value, object[] args)
        {
            if (value == null)
            {
                return null;
            }
            if ((args.Length >= 2) && ((!(args[1] is string[])) || (((string[])args[1]).Length % 2 != 0) || (args.Length > 2)))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong number of arguments in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }
            if (!typeof(IXPathNavigable).IsAssignableFrom(value.GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of value in Extract FunctionExpression. Extract can only be applied to values of type IXPathNavigable");
            }
            if (!typeof(string).IsAssignableFrom(args[0].GetType()) && !typeof(XPathExpression).IsAssignableFrom(args[0].GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of argument in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }

            XPathNavigator navigator = ((IXPathNavigable)value).CreateNavigator();
            XmlNamespaceManager nsManager = null;
            if ((args.Length == 2) && (args[1] is string[]) && (((string[])args[1]).Length != 0))
            {
                nsManager = ReadNameSpaces(args[1] as string[], navigator.NameTable);
            }

            if (typeof(XPathExpression).IsAssignableFrom(args[0].GetType()))
            {
                var xpExpr = args[0] as XPathExpression;
                if (nsManager != null)
                {
                    xpExpr.SetContext(nsManager);
                }

                // SelectSingleNode returns the first matching node as an XPathNavigator, or null
                // when none matches; CheckForConformity later reads its TypedValue.
                return navigator.SelectSingleNode(xpExpr);
            }

            if (typeof(string).IsAssignableFrom(args[0].GetType()))
            {
                if (nsManager == null)
                {
                    return navigator.SelectSingleNode((string)args[0]);
                }
                return navigator.SelectSingleNode((string)args[0], nsManager);
            }

            throw new InvalidExpressionException("Expression is invalid");
        }

        private static object ApplyTruncate(object value, object[] args)
        {
            if (value == null)
            {
                return null;
            }
            // Only DateTime values can be truncated, and exactly one DateTimePart argument is
            // expected.
            if (!(value is DateTime))
            {
                throw new InvalidExpressionException(string.Format(CultureInfo.CurrentCulture, "Truncate Expression is invalid: Truncate function cannot be applied to values of type '{0}'; it can only be applied to values of type 'System.DateTime'", value.GetType().FullName));
            }
            var dateTimeValue = (DateTime)value;

            if ((args.Length != 1) || !(args[0] is DateTimePart))
            {
                throw new InvalidExpressionException("Truncate Expression is invalid: Truncate expects a single argument of type DateTimePart");
            }
            var part = (DateTimePart)args[0];
            // Date returns the DateTime at midnight and Time returns a TimeSpan; every other part
            // returns an int.
            switch (part)
            {
                case DateTimePart.Date:
                    return dateTimeValue.Date;
                case DateTimePart.Day:
                    return dateTimeValue.Day;
                case DateTimePart.Month:
                    return dateTimeValue.Month;
                case DateTimePart.Time:
                    return dateTimeValue.TimeOfDay;
                case DateTimePart.Quarter:
                    // Integer division groups months in threes: for August, (8 - 1) / 3 = 2, and
                    // adding 1 gives quarter 3.
                    return (((dateTimeValue.Month - 1) / 3) + 1);
                case DateTimePart.Week:
                    // GetWeekOfYear with FirstFourDayWeek and Monday agrees with ISO 8601 week
                    // numbers for Thursday to Sunday but not always for Monday to Wednesday.
                    // Moving those days three days ahead lands on the Thursday of the same week,
                    // which carries the ISO week number. For example, a late-December Monday whose
                    // week holds the new year's first Thursday is counted as week 1.
                    var currentCulture = CultureInfo.InvariantCulture.Calendar;
                    var dayOfWeek = currentCulture.GetDayOfWeek(dateTimeValue);
                    if (dayOfWeek >= DayOfWeek.Monday && dayOfWeek <= DayOfWeek.Wednesday)
                    {
                        dateTimeValue = dateTimeValue.AddDays(3);
                    }
                    return currentCulture.GetWeekOfYear(dateTimeValue, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                case DateTimePart.Year:
                    return dateTimeValue.Year;
                default:
                    throw new InvalidExpressionException(string.Format(CultureInfo.CurrentCulture, "Truncate Expression is invalid: unknown DateTimePart value '{0}'", part));
            }
        }

        /// <summary>
        /// The flat pair array is read two items at a time, with even indexes as prefixes and odd
        /// indexes as namespaces, into a manager over the navigator's name table.
        /// </summary>
        private static XmlNamespaceManager ReadNameSpaces(string[] namespaces, XmlNameTable nameTable)
        {
            var nsManager = new XmlNamespaceManager(nameTable);
            for (int i = 0; i < namespaces.Length; i += 2)
            {
                // A null prefix is stored as the empty, default prefix.
                string prefix = namespaces[i] ?? string.Empty;
                // A prefix may repeat with the same namespace, but repeating it with a different
                // one is rejected: {"a", x, "a", x} is accepted and {"a", x, "a", y} throws.
                if (nsManager.HasNamespace(prefix) && !(nsManager.LookupNamespace(prefix).Equals(namespaces[i + 1])))
                {
                    throw new InvalidExpressionException("Expression is invalid: prefix '{0}' was used more than once", prefix);
                }
                if (namespaces[i + 1] == null)
                {
                    throw new InvalidExpressionException("Expression is invalid: expected xml namespace, but got '{0}'", namespaces[i + 1]);
                }

                string value = namespaces[i + 1];
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidExpressionException("Expression is invalid: namespace cannot be empty");
                }

                nsManager.AddNamespace(prefix, value);
            }
            return nsManager;
        }

        private static bool ValuesAreEqual(object left, object right)
        {
            // Plain equality is tried first. Otherwise an XPathItem on the left is compared by its
            // TypedValue, and the right is unwrapped too when it is also an XPathItem, so a
            // navigator on a text node "5" equals the string "5". A right-hand XPathItem paired
            // with a plain left value is never unwrapped.
            if (Equals(left, right))
            {
                return true;
            }
            var leftXp = left as XPathItem;
            if (leftXp != null)
            {
                var rightXp = right as XPathItem;
                if (rightXp != null)
                {
                    return Equals(leftXp.TypedValue, rightXp.TypedValue);
                }
                return Equals(leftXp.TypedValue, right);
            }
            return false;
        }

        #region Public Properties

        /// <summary>
        /// Returns an instace of an 'And' ExpressionOperator
        /// </summary>
        public static ExpressionOperator And { get { return _and; } }

        /// <summary>
        /// Returns an instace of a 'Between' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Between { get { return _between; } }

        /// <summary>
        /// Returns an instace of a 'Count' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Count { get { return _count; } }

        /// <summary>
        /// Returns an instace of a 'DoesNotMatch' ExpressionOperator
        /// </summary>
        public static ExpressionOperator DoesNotMatch { get { return _doesNotMatch; } }

        /// <summary>
        /// Returns an instace of an 'Exists' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Exists { get { return _exists; } }

        /// <summary>
        /// Returns an instace of an 'Extract' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Extract { get { return _extract; } }

        /// <summary>
        /// Returns an instace of an 'ExtractSingleValue' ExpressionOperator
        /// </summary>
        public static ExpressionOperator ExtractSingleValue { get { return _extractSingleValue; } }

        /// <summary>
        /// Returns an instace of an 'GreaterThan' ExpressionOperator
        /// </summary>
        public static ExpressionOperator GreaterThan { get { return _greaterThan; } }

        /// <summary>
        /// Returns an instace of an 'GreaterThanOrEqual' ExpressionOperator
        /// </summary>
        public static ExpressionOperator GreaterThanOrEqual { get { return _greaterThanOrEqual; } }

        /// <summary>
        /// Returns an instace of an 'In' ExpressionOperator
        /// </summary>
        public static ExpressionOperator In { get { return _in; } }

        /// <summary>
        /// Returns an instace of an 'Is' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Is { get { return _is; } }

        /// <summary>
        /// Returns an instace of an 'IsNot' ExpressionOperator
        /// </summary>
        public static ExpressionOperator IsNot { get { return _isNot; } }

        /// <summary>
        /// Returns an instace of an 'IsNotNull' ExpressionOperator
        /// </summary>
        public static ExpressionOperator IsNotNull { get { return _isNotNull; } }

        /// <summary>
        /// Returns an instace of an 'IsNull' ExpressionOperator
        /// </summary>
        public static ExpressionOperator IsNull { get { return _isNull; } }

        /// <summary>
        /// Returns an instace of an 'LessThan' ExpressionOperator
        /// </summary>
        public static ExpressionOperator LessThan { get { return _lessThan; } }

        /// <summary>
        /// Returns an instace of an 'LessThanOrEqual' ExpressionOperator
        /// </summary>
        public static ExpressionOperator LessThanOrEqual { get { return _lessThanOrEqual; } }

        /// <summary>
        /// Returns an instace of an 'Like' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Like { get { return _like; } }

        /// <summary>
        /// Returns an instace of a 'Matches' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Matches { get { return _matches; } }

        /// <summary>
        /// Returns an instace of an 'Not' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Not { get { return _not; } }

        /// <summary>
        /// Returns an instace of an 'NotBetween' ExpressionOperator
        /// </summary>
        public static ExpressionOperator NotBetween { get { return _notBetween; } }

        /// <summary>
        /// Returns an instace of an 'NotIn' ExpressionOperator
        /// </summary>
        public static ExpressionOperator NotIn { get { return _notIn; } }

        /// <summary>
        /// Returns an instace of an 'Or' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Or { get { return _or; } }

        /// <summary>
        /// Returns an instace of an 'OrderBy' ExpressionOperator
        /// </summary>
        public static ExpressionOperator OrderBy { get { return _orderBy; } }

        /// <summary>
        /// Returns an instace of a 'Truncate' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Truncate { get { return _truncate; } }

        /// <summary>
        /// Returns an instace of 'Xor' ExpressionOperator
        /// </summary>
        public static ExpressionOperator Xor { get { return _xor; } }

        /// <summary>
        /// Returns the type of the ExpressionOperator
        /// </summary>
        public ExpressionOperators Operator { get; private set; }

        #endregion

        #region Static Fields

        /// <summary>
        /// There is one shared instance per operator, created when the class is first used, and
        /// each property returns the same object every time.
        /// </summary>
        private static ExpressionOperator _and = new ExpressionOperator(ExpressionOperators.And);
        private static ExpressionOperator _between = new ExpressionOperator(ExpressionOperators.Between);
        private static ExpressionOperator _count = new ExpressionOperator(ExpressionOperators.Count);
        private static ExpressionOperator _doesNotMatch = new ExpressionOperator(ExpressionOperators.DoesNotMatch);
        private static ExpressionOperator _exists = new ExpressionOperator(ExpressionOperators.Exists);
        private static ExpressionOperator _extract = new ExpressionOperator(ExpressionOperators.Extract);
        private static ExpressionOperator _extractSingleValue = new ExpressionOperator(ExpressionOperators.ExtractSingleValue);
        private static ExpressionOperator _greaterThan = new ExpressionOperator(ExpressionOperators.GreaterThan);
        private static ExpressionOperator _greaterThanOrEqual = new ExpressionOperator(ExpressionOperators.GreaterThanOrEqual);
        private static ExpressionOperator _in = new ExpressionOperator(ExpressionOperators.In);
        private static ExpressionOperator _is = new ExpressionOperator(ExpressionOperators.Is);
        private static ExpressionOperator _isNot = new ExpressionOperator(ExpressionOperators.IsNot);
        private static ExpressionOperator _isNotNull = new ExpressionOperator(ExpressionOperators.IsNotNull);
        private static ExpressionOperator _isNull = new ExpressionOperator(ExpressionOperators.IsNull);
        private static ExpressionOperator _lessThan = new ExpressionOperator(ExpressionOperators.LessThan);
        private static ExpressionOperator _lessThanOrEqual = new ExpressionOperator(ExpressionOperators.LessThanOrEqual);
        private static ExpressionOperator _like = new ExpressionOperator(ExpressionOperators.Like);
        private static ExpressionOperator _matches = new ExpressionOperator(ExpressionOperators.Matches);
        private static ExpressionOperator _not = new ExpressionOperator(ExpressionOperators.Not);
        private static ExpressionOperator _notBetween = new ExpressionOperator(ExpressionOperators.NotBetween);
        private static ExpressionOperator _notLike = new ExpressionOperator(ExpressionOperators.NotLike);
        private static ExpressionOperator _notIn = new ExpressionOperator(ExpressionOperators.NotIn);
        private static ExpressionOperator _or = new ExpressionOperator(ExpressionOperators.Or);
        private static ExpressionOperator _orderBy = new ExpressionOperator(ExpressionOperators.OrderBy);
        private static ExpressionOperator _truncate = new ExpressionOperator(ExpressionOperators.Truncate);
        private static ExpressionOperator _xor = new ExpressionOperator(ExpressionOperators.Xor);

        #endregion
    }
}
