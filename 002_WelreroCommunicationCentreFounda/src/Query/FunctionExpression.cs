/*
 * Wraps a base expression with one operator (Count, Extract, ExtractSingleValue or Truncate) and
 * an ordered argument list. It evaluates by computing the base value first and handing it, with
 * the evaluated arguments, to the operator. The constructor, IsValid, WriteXml, ReadXml and
 * ToString all rely on the same per-operator argument layout. Extract kinds keep the XPath at
 * index 0 and a flat prefix/namespace string array at index 1, Truncate keeps a DateTimePart
 * constant at index 0, and Count may keep an element query at index 0. The Builder is borrowed
 * from the base expression, which this instance owns and disposes. The extension methods return
 * new expressions that take this instance as their base or left operand.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Properties;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    /// <summary> 
    /// Represents an expression that represents a function on a collection 
    /// </summary> 
    [Serializable]
    [XmlRoot(ElementName = "Query", Namespace = "http://www.welrero.nl/schemas/expression/2007")]
    public class FunctionExpression : Expression, System.IEquatable<FunctionExpression>,
        IFunctionExpressionBase, IRelationExpressionBase {

        #region Fields 

        /// <summary>
        /// Backing store for BaseExpression. GetValue, Builder and Dispose read it directly, so
        /// they skip the disposed check in the property getter. After Dispose it is null, and
        /// GetValue then reports a missing base expression.
        /// </summary>
        private Expression _baseExpression;

        #endregion

        #region Constructors 

        /// <summary>
        /// Leaves Operator, Arguments and the base expression null. Clone fills them through
        /// CloneTo, and ReadXml fills them from XML, so an instance built this way is not usable
        /// until one of those runs.
        /// </summary>
        internal FunctionExpression()
        {
        }

        /// <summary>
        /// Because values is a params object[], Extract(xpath, prefixes) arrives here as two
        /// values, the XPath and the whole string array. That is how index 0 holds the query and
        /// index 1 holds the namespace pairs. Count() passes no values, which gives an empty but
        /// non-null Arguments list.
        /// </summary>
        internal FunctionExpression(Expression baseExpression, ExpressionOperator op, params object[] values) : this()
        {
            BaseExpression = baseExpression;
            Operator = op;
            // Always a fresh list, so an expression built by this constructor never has null
            // Arguments, even with zero values.
            Arguments = new ArrayList();
            foreach (var value in values)
            {
                // Expression arguments are stored as they are, so a Count element query keeps its
                // own base and builder.
                var arg = value as Expression;
                if (arg != null)
                {
                    // Constants are rebound to this function's base expression, so every constant
                    // argument shares the same base as the function itself.
                    if (arg is ConstantExpression)
                    {
                        arg.BaseExpression = baseExpression;
                    }
                    Arguments.Add(arg);
                }
                else
                {
                    // Plain values such as an XPath string, an XPathExpression, a string[] of
                    // namespaces or a DateTimePart are wrapped in a ConstantExpression tied to the
                    // base. A null value is wrapped as well rather than skipped, so argument
                    // positions are preserved.
                    Arguments.Add(new ConstantExpression(value, baseExpression));
                }
            }
        }

        #endregion

        #region Properties 

        /// <summary> 
        /// Gets the expression that this function is applied to 
        /// </summary> 
        public override Expression BaseExpression {
            // Reading the property after disposal throws InvalidOperationException. Initialize,
            // IsValid, Equals, GetHashCode, WriteXml and ToString all go through this getter, so
            // they fail the same way on a disposed instance.
            get {
                if (IsDisposed) {
                    throw new System.InvalidOperationException(
                        string.Format(CultureInfo.CurrentCulture, Resources.Disposed_GetProperty, "BaseExpression", GetType().Name));
                }
                return _baseExpression;
            }
            // The setter has no disposed check. ReadXml uses it to attach the deserialized base.
            protected internal set {
                _baseExpression = value;
            }
        }

        /// <summary>
        /// Set only by the constructor, CloneTo and ReadXml. The stored instance's Operator member
        /// selects the branch in IsValid, WriteXml, ToString and the extension methods.
        /// </summary>
        public ExpressionOperator Operator { get; private set; }

        /// <summary>
        /// Holds either Expression instances, which are evaluated per object, or raw values, which
        /// are passed through. The list is null on an instance created by the parameterless
        /// constructor until CloneTo or ReadXml assigns it.
        /// </summary>
        public ArrayList Arguments { get; private set; }

        #endregion

        #region Methods 

        /// <summary> 
        /// Evaluates the function to a concrete value on the provided object obj 
        /// </summary> 
        /// <param name="obj">The BusinessObject instance that represents the object that we must evaluate this function on</param>
        /// <param name="session">The Session instance in use during this evaluation.</param>
        /// <returns>A concrete value.</returns> 
        public override object GetValue(BusinessObject obj, Session session)
        {
            // Checks the field rather than the property, so a disposed instance reports an invalid
            // expression here instead of an InvalidOperationException.
            if (_baseExpression == null)
            {
                throw new InvalidExpressionException(
                    "The Expression is invalid: missing base Expression in FunctionExpression");
            }
            if (Operator == null)
            {
                throw new InvalidExpressionException(
                    "The Expression is invalid: missing ExpressionOperator in FunctionExpression");
            }
            // The base is always evaluated first, against the same object and session that the
            // arguments use later.
            var baseValue = _baseExpression.GetValue(obj, session);
            // A null base value short-circuits: the operator is never called and the arguments are
            // never evaluated, so counting or truncating a missing value yields null.
            if (baseValue == null)
            {
                return null;
            }
            // Null and empty argument lists both go to the single-parameter ApplyFunction
            // overload. A plain Count() is evaluated this way.
            if (Arguments == null || Arguments.Count == 0)
            {
                return Operator.ApplyFunction(baseValue);
            }
            // Results are kept in argument order, so the operator sees the XPath at index 0 and
            // the namespaces at index 1, just as they were stored.
            var argValues = new object[Arguments.Count];
            for (var i = 0; i < Arguments.Count; i++)
            {
                // Expression arguments are evaluated against the current object. Anything else,
                // such as a value that was never wrapped, is passed to the operator unchanged.
                if (typeof(Expression).IsAssignableFrom(Arguments[i].GetType()))
                {
                    argValues[i] = ((Expression)Arguments[i]).GetValue(obj, session);
                }
                else
                {
                    argValues[i] = Arguments[i];
                }
            }
            return Operator.ApplyFunction(baseValue, argValues);
        }

        /// <summary> 
        /// Returns the query builder object associated with this part of the query 
        /// </summary> 
        public override ExpressionBuilder Builder => _baseExpression?.Builder;

        /// <summary> 
        /// Returns a value that indicates whether this Expression is a value expression. Value Expressions are by definition combinable with a relation. 
        /// </summary> 
        /// <returns>true</returns> 
        /// <remarks>Because this expression uses functions on a value to determine its value (such as Average on a collection), it is by definition a value Expression.</remarks> 
        public override bool IsValueExpression()
        {
            // Always true, so any function result, whether a count, an extracted value or a
            // truncated date, may sit on the left of a relation built by the methods below.
            return true;
        }

        /// <summary> 
        /// Initializes the query instance with the provided Session. This method replies on the underlying implementation for initialization. 
        /// </summary> 
        /// <param name="session">The Session instance that should be ued to initialize this query.</param> 
        public override void Initialize(Session session)
        {
            // The builder is initialized before the base expression. Both steps are skipped when
            // their value is null, so a function without a base initializes nothing.
            if (Builder != null)
            {
                Builder.Initialize(session);
            }
            if (BaseExpression != null)
            {
                BaseExpression.Initialize(session);
            }
        }

        /// <summary>
        /// Creates a bare instance and lets CloneTo copy the state, so the override chain builds
        /// the copy in a single pass.
        /// </summary>
        public override object Clone()
        {
            var clone = new FunctionExpression();
            CloneTo(clone);
            return clone;
        }

        /// <summary>
        /// base.CloneTo runs first so inherited state is copied before this type's fields. Only a
        /// FunctionExpression target is accepted.
        /// </summary>
        protected override void CloneTo(Expression clone)
        {
            base.CloneTo(clone);
            var cloneExpression = clone as FunctionExpression;
            if (cloneExpression == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Resources.InvalidType,
                        clone.GetType().Name, GetType().Name), "clone");
            }
            // A null argument list stays null on the clone, which keeps Equals and GetHashCode
            // identical between the original and the copy.
            if (Arguments != null)
            {
                cloneExpression.Arguments = new ArrayList();
                foreach (var argument in Arguments)
                {
                    // Cloneable arguments, for example Expression arguments, are copied through
                    // Clone. Other values are shared by reference. A null element is not cloneable
                    // and is added as null, so positions stay aligned.
                    var clonable = argument as System.ICloneable;
                    if (clonable != null)
                    {
                        cloneExpression.Arguments.Add(clonable.Clone());
                    }
                    else
                    {
                        cloneExpression.Arguments.Add(argument);
                    }
                }
            }
            // The operator instance is shared, not copied.
            cloneExpression.Operator = Operator;
        }

        /// <summary> 
        /// Retrieves a value that indicates whether the expression is valid before execution. When invalid, an expression cannot be executed. 
        /// </summary> 
        /// <param name="validationFailures">A collection of validation messages describing validation failures</param> 
        /// <returns>true if the expression is valid, false otherwise.</returns> 
        /// <devdoc> 
        /// The collection is passed to this method to make it able to report multiple failures in a single validation attempt. Making 
        /// this method throw exceptions would cause only a single validation failure to be reported. A second goal was 
        /// to make it possible to run this method without throwing exceptions for performance and debugability 
        /// (it takes a long time to propogate an exception up the call stack). If the validationFailures collection is null, an expression may throw new exceptions to indicate 
        /// the validation failure. 
        /// </devdoc> 
        public override bool IsValid(Collection<string> validationFailures)
        {
            // The method has two modes. With a null collection it returns false at the first
            // failure. With a collection it records every failure and decides at the end. Here a
            // base-class failure only returns early in the first mode, and otherwise the checks
            // continue.
            if (base.IsValid(validationFailures) == false && validationFailures == null)
            {
                return false;
            }
            // A missing base is recorded as a MissingPropertyValue message naming BaseExpression.
            // If the base exists, it is validated into the same collection.
            if (BaseExpression == null)
            {
                if (validationFailures == null)
                {
                    return false;
                }
                validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue,
                                                     GetType().Name, "BaseExpression"));
            }
            else if (BaseExpression.IsValid(validationFailures) == false && validationFailures == null)
            {
                return false;
            }
            // Both XPath operators need a ConstantExpression at index 0. A null placeholder left
            // by ReadXml, or a missing list, is reported as a missing XPathQuery. The namespace
            // array at index 1 is not checked here.
            if (Operator.Operator == ExpressionOperators.Extract || Operator.Operator == ExpressionOperators.ExtractSingleValue)
            {
                {
                    var queryConstantExpression = Arguments != null && Arguments.Count > 0 ? Arguments[0] as ConstantExpression : null;
                    if (queryConstantExpression == null)
                    {
                        if (validationFailures == null)
                        {
                            return false;
                        }
                        validationFailures.Add(string.Format(CultureInfo.CurrentUICulture,
                                                             Resources.MissingPropertyValue, GetType().Name,
                                                             "XPathQuery"));
                    }
                    else if (queryConstantExpression.IsValid(validationFailures) == false && validationFailures == null)
                    {
                        return false;
                    }
                }
            }
            else if (Operator.Operator == ExpressionOperators.Truncate)
            {
                // The message is built once and reused by both Truncate failure branches below, so
                // a missing argument and a wrongly typed one report identical text.
                const string errorMessage = "DateTimePart";
                var errorMessageText = string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue,
                    GetType().Name, errorMessage);
 
                // This covers a null list, an empty list and a null first element, for example
                // after ReadXml found no DateTimePart attribute.
                if (Arguments == null || Arguments.Count == 0 || Arguments[0] == null)
                {
                    if (validationFailures == null)
                    {
                        return false;
                    }
                    validationFailures.Add(errorMessageText);
                }
                else
                {
                    // Index 0 must be a ConstantExpression whose Value is a DateTimePart. A
                    // constant holding a string fails even if the text names a valid part.
                    var dateTimePartConstantExpression = Arguments[0] as ConstantExpression;
                    if (dateTimePartConstantExpression == null ||
                        !(dateTimePartConstantExpression.Value is DateTimePart))
                    {
                        if (validationFailures == null)
                        {
                            return false;
                        }
                        validationFailures.Add(errorMessageText);
                    }
                }
            }
            // In collecting mode the result depends on the whole collection, so a collection that
            // already held one message on entry yields false even when this expression is valid.
            // Count has no argument checks at all.
            return validationFailures == null || validationFailures.Count == 0;
        }

        /// <summary> 
        /// Writes the Expression to the provided XmlWriter instance using XML into the output stream. 
        /// </summary> 
        /// <param name="writer">The XmlWriter object used in the serialization of the Expression object.</param> 
        protected internal override void WriteXml(XmlWriter writer)
        {
            // The element name is chosen by operator: CountFunctionExpression,
            // XPathFunctionExpression or TruncateFunctionExpression. Any other operator writes
            // nothing. ReadXml dispatches on the same names.
            switch (Operator.Operator)
            {
                case ExpressionOperators.Count:
                    writer.WriteStartElement("CountFunctionExpression");
                    // base.WriteXml runs right after the start element, so anything it writes
                    // lands on this element. The Extract and Truncate branches write attributes
                    // after it, which XmlWriter only allows if base wrote no child content.
                    base.WriteXml(writer);
                    writer.WriteStartElement("BaseExpression");
                    BaseExpression.WriteXml(writer);
                    writer.WriteEndElement();
                    if (Arguments != null && Arguments.Count > 0)
                    {
                        // The optional element query is wrapped in ElementExpression, with its
                        // builder's XML written before the expression itself. ReadXml reads a new
                        // builder from that wrapper and then the first child element.
                        var arg = Arguments[0] as Expression;
                        writer.WriteStartElement("ElementExpression");
                        arg.Builder.WriteXml(writer);
                        arg.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    break;
                case ExpressionOperators.Extract:
                case ExpressionOperators.ExtractSingleValue:
                    writer.WriteStartElement("XPathFunctionExpression");
                    base.WriteXml(writer);
                    // The enum name is written here, and ReadXml compares it against the literal
                    // strings "Extract" and "ExtractSingleValue".
                    writer.WriteAttributeString("Function", Operator.Operator.ToString());
                    // The query may be stored as a string or as an XPathExpression. In either case
                    // only its text goes into the XPathQuery attribute.
                    var argument = (Arguments[0] as ConstantExpression).Value;
                    var argumentString = argument as string;
                    writer.WriteAttributeString("XPathQuery",
                                                argumentString ?? (argument as System.Xml.XPath.XPathExpression)
                                                                      .Expression);
                    writer.WriteStartElement("BaseExpression");
                    BaseExpression.WriteXml(writer);
                    writer.WriteEndElement();
                    // The namespace array alternates prefix and URI. For example, {"a", "urn:x",
                    // "b", "urn:y"} produces two Namespace elements, (a, urn:x) and (b, urn:y). An
                    // empty array writes none.
                    if (!((Arguments[1] as ConstantExpression).Value as string[]).Length.Equals(0))
                    {
                        var argumentXmlChildren = (Arguments[1] as ConstantExpression).Value as string[];
                        for (var i = 0; i < argumentXmlChildren.Length; i += 2)
                        {
                            writer.WriteStartElement("Namespace");
                            writer.WriteAttributeString("Prefix", argumentXmlChildren[i]);
                            writer.WriteAttributeString("Namespace", argumentXmlChildren[i + 1]);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    break;
                case ExpressionOperators.Truncate:
                    writer.WriteStartElement("TruncateFunctionExpression");
                    base.WriteXml(writer);
                    // The enum name of the DateTimePart is written, and ReadXml parses it back
                    // case-insensitively.
                    writer.WriteAttributeString("DateTimePart", (Arguments[0] as ConstantExpression).Value.ToString());
                    writer.WriteStartElement("BaseExpression");
                    BaseExpression.WriteXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;
            }
        }

        /// <summary> 
        /// Replaces the contents of this object with the information from the specified System.Xml.XPath.XPathNavigator object. This uses the provides XML namespace manager, builder and session. 
        /// </summary> 
        /// <param name="xpathNavigator">The System.Xml.XPath.XPathNavigator that specifies the XML information to deserialize into the Expression instance.</param>
        /// <param name="namespaceManager">The namespace manager to use during deserialization.</param> 
        /// <param name="builder">The builder to use during deserialization.</param> 
        protected internal override void ReadXml(System.Xml.XPath.XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
        {
            // base.ReadXml reads inherited state first. Every e: query below needs the e prefix
            // bound in namespaceManager.
            base.ReadXml(xpathNavigator, namespaceManager, builder);
            // Only the first child element inside BaseExpression is read. When BaseExpression is
            // absent, the current base is kept unchanged.
            var childNavigator = xpathNavigator.SelectSingleNode("e:BaseExpression/e:*", namespaceManager);
            if (childNavigator != null)
            {
                var baseName = childNavigator.LocalName;
                // Only these three element names may serve as the base. Any other name throws
                // NotSupportedException before an instance is created.
                if (!(new[] { "ConstantExpression", "CriterionExpression", "XPathFunctionExpression" }).Contains(baseName))
                {
                    throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.CSF_Query_UnsupportedExpressionType, "CountFunctionExpression", "BaseExpression", baseName));
                }
                // The element's local name selects the expression instance, which then reads its
                // own XML with the same resolver and builder.
                var baseExpressionInstance = Expression.GetExpression(baseName);
                baseExpressionInstance.ReadXml(childNavigator, namespaceManager, builder);
                // The base is assigned before the switch so that the ConstantExpressions created
                // at each case below are bound to this newly read base.
                BaseExpression = baseExpressionInstance;
            }
            // The switch dispatches on this element's own name, matching what WriteXml writes. An
            // unrecognized name leaves Operator and Arguments as they were.
            switch (xpathNavigator.LocalName)
            {
                case "CountFunctionExpression":
                    // The element query gets a new builder read from the ElementExpression node,
                    // separate from the builder passed in. Arguments are replaced only when that
                    // wrapper has a child expression, and otherwise the previous list (null on a
                    // fresh instance) stays.
                    var elementExpressionNavigator = xpathNavigator.SelectSingleNode("e:ElementExpression", namespaceManager);
                    if (elementExpressionNavigator != null)
                    {
                        var innerBuilder = new ExpressionBuilder();
                        innerBuilder.ReadXml(elementExpressionNavigator, namespaceManager, innerBuilder);
                        var expressionElementNavigator = elementExpressionNavigator.SelectSingleNode("e:*", namespaceManager);
                        if (expressionElementNavigator != null)
                        {
                            var elementExpression = Expression.GetExpression(expressionElementNavigator.LocalName);
                            elementExpression.ReadXml(expressionElementNavigator, namespaceManager, innerBuilder);

                            Arguments = new ArrayList();
                            Arguments.Add(elementExpression);
                        }
                    }
                    // Count is set even when no element query was found, giving a plain collection
                    // count.
                    Operator = ExpressionOperator.Count;
                    break;
                case "XPathFunctionExpression":
                    // A missing Function attribute leaves Operator as it was. A present but
                    // unrecognized value throws XmlException.
                    var functionTypeAttribute = xpathNavigator.SelectSingleNode("@Function");
                    if (functionTypeAttribute != null)
                    {
                        if (functionTypeAttribute.Value == "Extract")
                        {
                            Operator = ExpressionOperator.Extract;
                        }
                        else if (functionTypeAttribute.Value == "ExtractSingleValue")
                        {
                            Operator = ExpressionOperator.ExtractSingleValue;
                        }
                        else
                        {
                            throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, "XPathFunctionExpression", "Function"));
                        }
                    }

                    // The list is rebuilt with two slots in every case, index 0 for the query and
                    // index 1 for the namespaces, which keeps the layout WriteXml and ToString
                    // index into.
                    Arguments = new ArrayList();
                    var xpathNavigatorSelectSingleNode = xpathNavigator.SelectSingleNode("@XPathQuery");
                    if (xpathNavigatorSelectSingleNode != null)
                    {
                        Arguments.Add(new ConstantExpression(xpathNavigatorSelectSingleNode.Value, BaseExpression));
                    }
                    else
                    {
                        // The null placeholder keeps the namespaces at index 1. IsValid later
                        // reports it as a missing XPathQuery.
                        Arguments.Add(null);
                    }
                    var namespacesCollection = new Collection<string>();
                    var arguments = xpathNavigator.Select("e:Namespace", namespaceManager);
                    while (arguments.MoveNext())
                    {
                        var prefixNavigator = arguments.Current;
                        var prefixAttributeNavigator = prefixNavigator.SelectSingleNode("@Prefix");
                        var namespaceAttributeNavigator = prefixNavigator.SelectSingleNode("@Namespace");
                        // A pair is kept only when both attributes are present and non-empty, and
                        // it is added as two entries, so the flat array always has an even length.
                        if (prefixAttributeNavigator != null && namespaceAttributeNavigator != null && !string.IsNullOrEmpty(prefixAttributeNavigator.Value) && !string.IsNullOrEmpty(namespaceAttributeNavigator.Value))
                        {
                            namespacesCollection.Add(prefixAttributeNavigator.Value);
                            namespacesCollection.Add(namespaceAttributeNavigator.Value);
                        }
                    }
                    // This is always added, possibly as an empty array, which WriteXml treats as
                    // "no Namespace elements".
                    Arguments.Add(new ConstantExpression(namespacesCollection.ToArray(), BaseExpression));
                    break;
                case "TruncateFunctionExpression":
                    // Truncate is set even when the attribute is missing. In that case Arguments
                    // stays empty and IsValid reports the missing DateTimePart.
                    Operator = ExpressionOperator.Truncate;
                    Arguments = new ArrayList();
                    var convertSingleNode = xpathNavigator.SelectSingleNode("@DateTimePart");
                    if (convertSingleNode != null)
                    {
                        // Parsing ignores case. A name that is not a DateTimePart member makes
                        // Enum.Parse throw ArgumentException.
                        var convertArgumentType = (DateTimePart)Enum.Parse(typeof(DateTimePart), convertSingleNode.Value, true);
                        Arguments.Add(new ConstantExpression(convertArgumentType, BaseExpression));
                    }
                    break;
            }
        }

        /// <summary> 
        /// Returns a value that indicates whether this Query is equal to the specified Query instance. 
        /// </summary> 
        /// <param name="other">The Query instance to compare against.</param> 
        /// <returns>true if all the components of me Query instance are equal to those of the specified Query instance. This includes the underlying type of all Expressions as well and the specific values provided to those expressions.</returns> 
        public bool Equals(FunctionExpression other)
        {
            if (other == null)
            {
                return false;
            }
            // The two-argument call is the static object.Equals, which is null-safe and otherwise
            // defers to the operator's own Equals.
            if (!Equals(Operator, other.Operator))
            {
                return false;
            }
            // A null list and an empty list count as equal, which matches GetHashCode, where
            // neither contributes anything.
            if (Arguments == null || Arguments.Count == 0)
            {
                if (other.Arguments != null && other.Arguments.Count > 0)
                {
                    return false;
                }
            }
            else
            {
                if (other.Arguments == null || Arguments.Count != other.Arguments.Count)
                {
                    return false;
                }
                for (var i = 0; i < Arguments.Count; i++)
                {
                    // Arguments are compared pairwise in order through object.Equals, so {x, y}
                    // and {y, x} are different expressions.
                    if (!Equals(Arguments[i], other.Arguments[i]))
                    {
                        return false;
                    }
                }
            }
            if (!Equals(BaseExpression, other.BaseExpression))
            {
                return false;
            }
            // The builders must also match. Because Builder comes from the base, this mostly
            // follows from the base comparison above.
            if (!Equals(Builder, other.Builder))
            {
                return false;
            }
            return base.Equals(other);
        }

        /// <summary> 
        /// Returns a value that indicates whether this Query is equal to the specified Query instance. 
        /// </summary> 
        /// <param name="other">The Query instance to compare against.</param> 
        /// <returns>true if all the components of me Query instance are equal to those of the specified Query instance. This includes the underlying type of all Expressions as well and the specific values provided to those expressions.</returns> 
        public override bool Equals(Expression other)
        {
            // Any non-FunctionExpression, including null, becomes null here and compares as not
            // equal.
            return Equals(other as FunctionExpression);
        }

        /// <summary> 
        /// Returns a value that indicates whether this Query is equal to the specified Query instance. 
        /// </summary> 
        /// <param name="obj">The Query instance to compare against.</param> 
        /// <returns>true if all the components of me Query instance are equal to those of the specified Query instance. This includes the underlying type of all Expressions as well and the specific values provided to those expressions.</returns> 
        public override bool Equals(object obj)
        {
            // Routes through the typed overload, so all three Equals methods give the same answer.
            return Equals(obj as FunctionExpression);
        }

        /// <summary> 
        /// Returns the hash code for this Query instance, to be used in collections. 
        /// </summary> 
        /// <returns>The hash code of this Query instance.</returns> 
        public override int GetHashCode()
        {
            // The hash starts from the type's hash and XORs in every non-null component. It
            // ignores argument order, so swapped arguments collide. Equal arguments cancel out,
            // since x ^ x is 0, so {a, a} hashes like an empty list. Equal instances still always
            // hash alike.
            var result = typeof(FunctionExpression).GetHashCode();
            if (Arguments != null && Arguments.Count > 0)
            {
                foreach (var obj in Arguments.Cast<object>().Where(obj => obj != null))
                {
                    result = result ^ obj.GetHashCode();
                }
            }
            if (BaseExpression != null)
            {
                result = result ^ BaseExpression.GetHashCode();
            }
            if (Builder != null)
            {
                result = result ^ Builder.GetHashCode();
            }
            if (Operator != null)
            {
                result = result ^ Operator.GetHashCode();
            }
            return result;
        }

        /// <summary> 
        /// Disposes this instance and renders it unusable. 
        /// </summary> 
        /// <param name="includeManaged">true to also discard to discard managed objects</param> 
        protected override void Dispose(bool includeManaged)
        {
            // The non-short-circuit & evaluates all three operands, with the same result as &&.
            // The base is disposed only once, because the field is cleared. Since Count(),
            // Extract() and the other extension methods use this instance as their new
            // expression's base, disposing that outer expression also disposes this one.
            if (!IsDisposed & includeManaged & _baseExpression != null)
            {
                _baseExpression.Dispose();
                _baseExpression = null;
            }
            base.Dispose(includeManaged);
        }

        /// <summary>Converts the value of this Query to its equivalent string representation.</summary>
        /// <returns>The string representation of the value of this Query object that consists of a sequence of characters terminated by a null character, or String.Empty, if the string is empty.</returns>
        public override string ToString()
        {
            // The text form is chosen by operator. Operators without a case fall back to the base
            // class text.
            switch (Operator.Operator)
            {
                case ExpressionOperators.Count:
                    if (Arguments != null && Arguments.Count > 0)
                    {
                        // With an element query this gives, for example, "Orders.Count(x)".
                        // Without one it gives "Orders.Count()", where each part is the ToString
                        // of that expression.
                        return string.Format(CultureInfo.InvariantCulture, "{0}.Count({1})",
                        BaseExpression, Arguments[0]);
                    }
                    return string.Format(CultureInfo.InvariantCulture, "{0}.Count()",
                    BaseExpression);
                case ExpressionOperators.Extract:
                case ExpressionOperators.ExtractSingleValue:
                    // Only the first and last namespace entries are shown. For {"a", "urn:x"} and
                    // the query "/item", the result reads Base.Extract("/item", new string[2]
                    // {"a", "urn:x"}). For longer arrays the middle pairs are omitted from the
                    // text.
                    var argument = (Arguments[0] as ConstantExpression).Value;
                    var argumentString = argument as string;
                    var namespaceArgumentsToString = (Arguments[1] as ConstantExpression).Value as string[];

                    return string.Format(CultureInfo.InvariantCulture, "{0}.{1}(\"{2}\", new string[2] {{\"{3}\", \"{4}\"}})",
                        BaseExpression, Operator.Operator,
                        argumentString ?? (argument as System.Xml.XPath.XPathExpression).Expression,
                        namespaceArgumentsToString.FirstOrDefault(), namespaceArgumentsToString.LastOrDefault());
                case ExpressionOperators.Truncate:
                    // The DateTimePart is shown through the ToString of the constant expression
                    // rather than the raw enum value.
                    return string.Format(CultureInfo.InvariantCulture, "{0}.{1}({2})", BaseExpression, Operator.Operator, (Arguments[0] as ConstantExpression).ToString());
            }
            return base.ToString();
        }

        #region Modify dynamically

        /// <summary>
        /// Adds an expression to this expression that defines an "Count" function that is executed in the datasource. 
        /// Notice that this is not the same as QueryMarkSideEffectFriendlyMethod attribute which results in a method 
        /// not being allowed to execute on the BusinessObject instance 
        /// </summary>
        /// <returns>FunctionExpression</returns>
        public FunctionExpression Count()
        {
            // Counting is allowed only on top of an Extract function. Any other operator throws
            // NotSupportedException naming itself and "Count".
            if (Operator.Operator != ExpressionOperators.Extract)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "Count"));
            }

            // The new expression takes this one as its base and has an empty argument list, so
            // GetValue calls the single-parameter ApplyFunction.
            return new FunctionExpression(this, ExpressionOperator.Count);
        }
        /// <summary> 
        /// Adds an expression to this expression that defines an "Count" function that is implemented in the datasource 
        /// Notice that this is not the same as QueryMarkSideEffectFriendlyMethod attribute which results in a method 
        /// not being allowed to execute on the BusinessObject instance 
        /// </summary> 
        /// <param name="collectionElementQuery">The Expression that specifies the query on elements in the collection to count</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression Count(Expression collectionElementQuery)
        {
            // There is no operator check here, unlike the parameterless overload. The element
            // query is stored unchanged, because the constructor rebinds only ConstantExpressions.
            if (collectionElementQuery == null)
            {
                throw new System.ArgumentNullException("collectionElementQuery");
            }
            return new FunctionExpression(this, ExpressionOperator.Count, collectionElementQuery);
        }
        /// <summary> 
        /// Adds an expression to this expression that defines an XPathExpression (§2.5.1.46) expression that is ultimately used to select from collections of objects. The expression returned will always yield collection results 
        /// </summary> 
        /// <param name="xpath">The xpath on the owning collection type</param> 
        /// <param name="prefixesAndNamespaces">An array in which the elements alternate between a prefix and a namespace that is used in the XPath query see also (§2.5.1.46#section_08982fce215f40718b89063777d4a052)</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression Extract(string xpath, params string[] prefixesAndNamespaces)
        {
            // Chaining is only allowed when this instance is itself an Extract. The string query
            // and the whole prefix array become arguments 0 and 1.
            if (Operator.Operator != ExpressionOperators.Extract)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "Extract"));
            }

            return new FunctionExpression(this, ExpressionOperator.Extract, xpath, prefixesAndNamespaces);
        }
        /// <summary> 
        /// Adds an expression to this expression that defines an XPathExpression (§2.5.1.46) expression that is ultimately used to select from collections of objects. The expression returned will always yield collection results 
        /// </summary> 
        /// <param name="xpath">The xpath on the owning collection type</param> 
        /// <param name="prefixesAndNamespaces">An array in which the elements alternate between a prefix and a namespace that is used in the XPath query see also (§2.5.1.46#section_08982fce215f40718b89063777d4a052)</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression Extract(XPathExpression xpath, params string[] prefixesAndNamespaces)
        {
            // The same rule and layout apply as in the string overload. The XPathExpression is
            // stored as is, and WriteXml and ToString write its Expression text.
            if (Operator.Operator != ExpressionOperators.Extract)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "Extract"));
            }

            return new FunctionExpression(this, ExpressionOperator.Extract, xpath, prefixesAndNamespaces);
        }
        /// <summary> 
        /// Adds an expression to this expression that defines an XPathExpression expression that is ultimately used to select from collections of objects. The expression returned will always yield a single value (as the name implies) 
        /// </summary> 
        /// <param name="xpath">The xpath on the owning collection type</param> 
        /// <param name="prefixesAndNamespaces">An array in which the elements alternate between a prefix and a namespace that is used in the XPath query see also (§2.5.1.46#section_08982fce215f40718b89063777d4a052)</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression ExtractSingleValue(string xpath, params string[] prefixesAndNamespaces)
        {
            // This also requires an Extract base. The result differs only in its operator, which
            // WriteXml records in the Function attribute.
            if (Operator.Operator != ExpressionOperators.Extract)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "ExtractSingleValue"));
            }

            return new FunctionExpression(this, ExpressionOperator.ExtractSingleValue, xpath, prefixesAndNamespaces);
        }
        /// <summary> 
        /// Adds an expression to this expression that defines an XPath expression that is ultimately used to select from collections of objects. The expression returned will always yield a single value (as the name implies) 
        /// </summary> 
        /// <param name="xpath">The xpath on the owning collection type</param> 
        /// <param name="prefixesAndNamespaces">An array in which the elements alternate between a prefix and a namespace that is used in the XPath query see also (§2.5.1.46#section_08982fce215f40718b89063777d4a052)</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression ExtractSingleValue(XPathExpression xpath, params string[] prefixesAndNamespaces)
        {
            // Same requirement as the string overload: only an Extract can be extended into a
            // single-value extraction.
            if (Operator.Operator != ExpressionOperators.Extract)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "ExtractSingleValue"));
            }

            return new FunctionExpression(this, ExpressionOperator.ExtractSingleValue, xpath, prefixesAndNamespaces);
        }

        /// <summary> 
        /// Defines a function that truncates the value of the current query to a specified date part that is executed at the data source. 
        /// </summary> 
        /// <param name="dateTimePart">The DateTimePart for truncation</param> 
        /// <returns>FunctionExpression</returns> 
        public FunctionExpression Truncate(DateTimePart dateTimePart)
        {
            // Only an existing Truncate can be truncated again. Any other operator throws
            // NotSupportedException naming itself and "Truncate".
            if (Operator.Operator != ExpressionOperators.Truncate)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.CurrentUICulture,
                        Properties.Resources.CannotExtendExpression, "FunctionExpression (" + Operator.Operator + ")",
                        "Truncate"));
            }

            // The DateTimePart is wrapped by the constructor in a ConstantExpression at index 0,
            // which is the shape IsValid checks for.
            return new FunctionExpression(this, ExpressionOperator.Truncate,
                                          dateTimePart);
        }

        #endregion

        #region Create new Expressions

        /// <summary> 
        /// Returns a new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, an inclusive lower bound, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </summary> 
        /// <param name="lowerBound">The inclusive lower bound on this Expression (§2.5.1.15) and the ConstantExpression (§2.5.1.12) containing the provided value as its Value property.</param> 
        /// <param name="upperBound">The inclusive upper bound on this Expression (§2.5.1.15) and the ConstantExpression (§2.5.1.12) containing the provided value as its Value property.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression (§2.5.1.15), a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression (§2.5.1.15).</returns> 
        public RelationExpression Between(System.IComparable lowerBound, System.IComparable upperBound)
        {
            // Defaults to inclusive bounds.
            return Between(lowerBound, upperBound, true);
        }

        /// <summary> 
        /// Returns a new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, an inclusive lower bound, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </summary> 
        /// <param name="lowerBound">The lower bound on this Expression (§2.5.1.15) and the ConstantExpression (§2.5.1.12) containing the provided value as its Value property.</param> 
        /// <param name="upperBound">The upper bound on this Expression (§2.5.1.15) and the ConstantExpression (§2.5.1.12) containing the provided value as its Value property.</param> 
        /// <param name="inclusive">Determines wether the specified boundaries are inclusive or exclusive.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the boundary clauses, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </returns> 
        public RelationExpression Between(System.IComparable lowerBound, System.IComparable upperBound, bool inclusive)
        {
            if (lowerBound == null)
            {
                throw new System.ArgumentNullException("lowerBound");
            }
            if (upperBound == null)
            {
                throw new System.ArgumentNullException("upperBound");
            }
            // Both bounds and the flag are packed into one constant. Between(1, 10) gives the
            // array {1, 10, true}, where the bool is stored as an IComparable. The constant uses
            // this expression's Builder, which is null when there is no base.
            return new RelationExpression(this, new ConstantExpression(new System.IComparable[] { lowerBound, upperBound, inclusive }, Builder), ExpressionOperator.Between);
        }

        /// <summary> 
        /// Returns a new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression and a ConstantExpression (§2.5.1.12) containing the pattern set as the right Expression. 
        /// </summary> 
        /// <param name="pattern">The pattern that should not be matched against in the querying implementation.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the match clause, and a ConstantExpression (§2.5.1.12) containing the pattern set as the right Expression. 
        /// </returns> 
        public RelationExpression DoesNotMatch(string pattern)
        {
            // Builds a relation that keeps this function as the left operand, the pattern constant
            // on the right and DoesNotMatch as the operator. A null pattern is not rejected here.
            return new RelationExpression(this, new ConstantExpression(pattern, Builder), ExpressionOperator.DoesNotMatch);
        }

        /// <summary> 
        /// Returns a new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) as a collection element query set as the right Expression. 
        /// </summary> 
        /// <param name="collectionElementQuery">The Expression (§2.5.1.15) that specifies the query on elements in the collection</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the exists clause, and a ConstantExpression (§2.5.1.12) containing null as the right Expression. 
        /// </returns> 
        public RelationExpression Exists(Expression collectionElementQuery)
        {
            // The element query is passed as the right operand directly, not wrapped in a
            // constant.
            if (collectionElementQuery == null)
            {
                throw new System.ArgumentNullException("collectionElementQuery");
            }
            return new RelationExpression(this, collectionElementQuery, ExpressionOperator.Exists);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines a greater than (>) clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the greater than clause. It is automatically converted to a ConstantExpression that is used as the right Expression</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the greater than clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </returns> 
        public RelationExpression GreaterThan(System.IComparable value)
        {
            // Null is not rejected and becomes a constant holding null. The same applies to the
            // other single-value comparisons below.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.GreaterThan);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines a greater than or equal (>=) clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the greater than or equal clause. It is automatically converted to a ConstantExpression that is used as the right Expression. 
        /// </param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the greater than clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </returns> 
        public RelationExpression GreaterThanOrEqual(System.IComparable value)
        {
            // Builds a relation that keeps this function as the left operand, the value constant
            // on the right and GreaterThanOrEqual as the operator.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.GreaterThanOrEqual);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an in clause. 
        /// </summary> 
        /// <param name="values">The list of values that should be used in the in clause.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) referring to the collection of values set as the left Expression, a BinaryExpression containing the operator specifying the in clause, and a ConstantExpression (§2.5.1.12) containing the Array (§2.2.4.39) of values set as the right Expression. 
        /// </returns> 
        public RelationExpression In(IEnumerable values)
        {
            // The whole sequence is wrapped in a single constant, not one constant per value. Only
            // a null sequence is rejected.
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }
            return new RelationExpression(this, new ConstantExpression(values, Builder), ExpressionOperator.In);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an equals (=) clause. In complex types that implement the pattern that is supported by the EqualityComparer(T) methods, the results are not related to the Clr for the object 
        /// </summary> 
        /// <param name="value">The value that should be used in the equals clause. It is automatically converted to a ConstantExpression that is used as the right Expression. 
        /// </param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the equals clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </returns> 
        public RelationExpression Is(object value)
        {
            // Accepts any object, not just IComparable, since equality needs no ordering.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.Is);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an not equals (= not) clause. Guaranteed same functionality as using the not operator on the Is clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the equals clause. It is automatically converted to a ConstantExpression that is used as the right Expression. 
        /// </param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the equals clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression. 
        /// </returns> 
        public RelationExpression IsNot(object value)
        {
            // Mirrors Is with the IsNot operator, and accepts null in the same way.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.IsNot);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines a is not null clause. 
        /// </summary> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the is not null clause, and a ConstantExpression (§2.5.1.12) with the value of null as the right Expression. 
        /// </returns> 
        public RelationExpression IsNotNull()
        {
            // Has no right operand at all. The right side is passed as null rather than as a
            // constant holding null.
            return new RelationExpression(this, null, ExpressionOperator.IsNotNull);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an is not not clause. 
        /// </summary> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the is not null clause, and a ConstantExpression (§2.5.1.12) with the value of null as the right Expression.</returns> 
        public RelationExpression IsNull()
        {
            // Like IsNotNull, this has no right operand and differs only in the operator.
            return new RelationExpression(this, null, ExpressionOperator.IsNull);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an less than (&lt;) clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the less than clause. It is automatically converted to a ConstantExpression that is used as the right Expression. 
        /// </param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the greater than clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression.</returns> 
        public RelationExpression LessThan(System.IComparable value)
        {
            // Builds a relation that keeps this function as the left operand, the value constant
            // on the right and LessThan as the operator.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.LessThan);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an less than or equal (&lt;=) clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the greater than or equal clause. It is automatically converted to a ConstantExpression that is used as the right Expression. 
        /// </param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the greater than clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression.</returns> 
        public RelationExpression LessThanOrEqual(System.IComparable value)
        {
            // Builds a relation that keeps this function as the left operand, the value constant
            // on the right and LessThanOrEqual as the operator.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.LessThanOrEqual);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an like clause. 
        /// </summary> 
        /// <param name="value">The value that should be used in the like clause. It is automatically converted to a ConstantExpression that is used as the right Expression.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the like clause, and a ConstantExpression (§2.5.1.12) containing the IComparable set as the right Expression.</returns> 
        public RelationExpression Like(System.IComparable value)
        {
            // The value is taken as IComparable, not only as a string, and is wrapped like the
            // other comparison values.
            return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.Like);
        }

        /// <summary> 
        /// Returns a new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression and a ConstantExpression (§2.5.1.12) containing the pattern set as the right Expression. 
        /// </summary> 
        /// <param name="pattern">The pattern that should be matched against in the querying implementation.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) set as the left Expression, a BinaryExpression containing the operator specifying the match clause, and a ConstantExpression (§2.5.1.12) containing the pattern set as the right Expression.</returns> 
        public RelationExpression Matches(string pattern)
        {
            // Builds a relation that keeps this function as the left operand, the pattern constant
            // on the right and Matches as the operator.
            return new RelationExpression(this, new ConstantExpression(pattern, Builder), ExpressionOperator.Matches);
        }

        /// <summary> 
        /// Returns a new RelationExpression with the provided Expression set as the left Expression, an inclusive lower bound, and a ConstantExpression containing the IComparable set as the right Expression. 
        /// </summary> 
        /// <param name="lowerBound">The lower bound on this Expression and the ConstantExpression containing the provided value as its Value property.</param> 
        /// <param name="upperBound">The upper bound on this Expression and the ConstantExpression containing the provided value as its Value property.</param> 
        /// <returns>A new RelationExpression with the provided Expression set as the left Expression, a ConstantExpression containing the IComparable set as the right Expression.</returns> 
        public RelationExpression NotBetween(System.IComparable lowerBound, System.IComparable upperBound)
        {
            // Defaults to inclusive bounds, as Between does.
            return NotBetween(lowerBound, upperBound, true);
        }

        /// <summary> 
        /// Returns a new RelationExpression with the provided Expression set as the left Expression, an inclusive lower bound, and a ConstantExpression containing the IComparable set as the right Expression. 
        /// </summary> 
        /// <param name="lowerBound">The lower bound on this Expression and the ConstantExpression containing the provided value as its Value property.</param> 
        /// <param name="upperBound">The upper bound on this Expression and the ConstantExpression containing the provided value as its Value property.</param> 
        /// <param name="inclusive">Determines whether the specified boundaries are inclusive or exclusive.</param> 
        /// <returns>A new RelationExpression with the provided Expression set as the left Expression, a BinaryExpression containing the operator specifying the boundary clauses, and a ConstantExpression containing the IComparable set as the right Expression.</returns> 
        public RelationExpression NotBetween(System.IComparable lowerBound, System.IComparable upperBound, bool inclusive)
        {
            if (lowerBound == null)
            {
                throw new System.ArgumentNullException("lowerBound");
            }
            if (upperBound == null)
            {
                throw new System.ArgumentNullException("upperBound");
            }
            // Uses the same three-element {lower, upper, inclusive} packing as Between, with only
            // the operator differing.
            return new RelationExpression(this, new ConstantExpression(new System.IComparable[] { lowerBound, upperBound, inclusive }, Builder), ExpressionOperator.NotBetween);
        }

        /// <summary> 
        /// Adds an expression to this expression that defines an not in clause. 
        /// </summary> 
        /// <param name="values">The list of values that should be used in the not in clause.</param> 
        /// <returns>A new RelationExpression (§2.5.1.43) with the provided Expression (§2.5.1.15) referring to the collection of values set as the left Expression, a BinaryExpression containing the operator specifying the not in clause, and a ConstantExpression (§2.5.1.12) containing the Array (§2.2.4.39) of values set as the right Expression.</returns> 
        public RelationExpression NotIn(IEnumerable values)
        {
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }
            // Mirrors In. The sequence is wrapped as one constant, and only a null sequence is
            // rejected.
            return new RelationExpression(this, new ConstantExpression(values, Builder), ExpressionOperator.NotIn);
        }
        #endregion
        #endregion
    }
} 
