using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    /// <summary>
    /// A logical expression.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Query", Namespace = "http://www.welrero.nl/schemas/expression/2007")]
    public class LogicalExpression : CompoundExpression, IEquatable<LogicalExpression>, ILogicalExpressionBase, IOrderExpressionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalExpression" /> class.
        /// </summary>
        internal LogicalExpression()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalExpression" /> class with the given left hand side, right hand side and operator.
        /// </summary>
        /// <param name="leftHandSide">The left hand side expression.</param>
        /// <param name="rightHandSide">The right hand side expression.</param>
        /// <param name="op">The <see cref="ExpressionOperator" />.</param>
        /// <exception cref="ArgumentNullException">
        /// <em>leftHandSide</em> is not set to a instance of <see cref="Expression" />. -or - <br />
        /// <em>rightHandSide</em> is not set to a instance of <see cref="Expression" />.
        /// </exception>
        internal LogicalExpression(Expression leftHandSide, Expression rightHandSide, ExpressionOperator op) : base(leftHandSide, rightHandSide, op)
        {
            if (leftHandSide == null)
            {
                throw new ArgumentNullException("leftHandSide");
            }
            if (op.Operator != ExpressionOperators.Not && rightHandSide == null)
            {
                throw new ArgumentNullException("rightHandSide");
            }
        }

        /// <summary>
        /// Checks the left and right hand sides of the expression for conformity to the given <see cref="BusinessObject" />.
        /// </summary>
        /// <param name="obj">The <see cref="BusinessObject" /> to check the operands for conformity to.</param>
        /// <returns>
        /// <see langword="true" /> if the given instance conforms to the operands; otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="InvalidExpressionException">
        /// <em>LeftHandSide</em> is <see langword="null" /> (<em>Nothing</em> in Visual Basic) or is not an <see cref="Expression" />. -or - <br />
        /// <em>RightHandSide</em> is <see langword="null" /> (<em>Nothing</em> in Visual Basic) or is not an <see cref="Expression" />.
        /// </exception>
        public override bool CheckForConformity(BusinessObject obj, Session session)
        {
            Expression leftHandSide = LeftHandSide;
            Expression rightHandSide = RightHandSide;

            if (leftHandSide == null || (rightHandSide == null && Operator.Operator != ExpressionOperators.Not))
            {
                throw new InvalidExpressionException("{0} Expression is invalid: either the LeftHandSide is null or not an Expression, or the RightHandSide is null or not an Expression", Operator.Operator);
            }

            if ((object)leftHandSide.Builder != (object)Builder)
            {
                leftHandSide.Builder.QueryType = Builder.QueryType;
                leftHandSide.Builder.Session = Builder.Session;
            }
            if (rightHandSide != null && (object)rightHandSide.Builder != (object)Builder)
            {
                rightHandSide.Builder.QueryType = Builder.QueryType;
                rightHandSide.Builder.Session = Builder.Session;
            }
            
            switch (Operator.Operator)
            {
                case ExpressionOperators.And:
                    return leftHandSide.CheckForConformity(obj, session) && rightHandSide.CheckForConformity(obj, session);
                case ExpressionOperators.Or:
                    return leftHandSide.CheckForConformity(obj, session) || rightHandSide.CheckForConformity(obj, session);
                case ExpressionOperators.Xor:
                    return (leftHandSide.CheckForConformity(obj, session) ^ rightHandSide.CheckForConformity(obj, session));
                case ExpressionOperators.Not:
                    if (leftHandSide is CompoundExpression leftHandSideExpression && leftHandSideExpression.Operator.Operator == ExpressionOperators.Not)
                    {
                        return leftHandSideExpression.LeftHandSide.CheckForConformity(obj, session);
                    }
                    return !leftHandSide.CheckForConformity(obj, session);
                default:
                    throw new InvalidExpressionException("Expression is invalid: cannot check conformity for operator '{0}'", Operator.Operator);
            }
        }

        /// <summary>
        /// Returns whether the given object conforms to the expression.  This is an alias to <see cref="M:CheckForConformity(BusinessObject)" />.
        /// </summary>
        /// <param name="obj">The object to check conformity to this object against.</param>
        /// <returns>
        /// <see langword="true" /> if the object conforms to the expression; otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="InvalidExpressionException">
        /// <em>LeftHandSide</em> is <see langword="null" /> (<em>Nothing</em> in Visual Basic) or is not an <see cref="Expression" />. -or - <br />
        /// <em>RightHandSide</em> is <see langword="null" /> (<em>Nothing</em> in Visual Basic) or is not an <see cref="Expression" />.
        /// </exception>
        public override object GetValue(BusinessObject obj, Session session)
        {
            return CheckForConformity(obj, session);
        }

        /// <summary>
        /// In a derived class, clones the <see cref="Expression" />.
        /// </summary>
        /// <returns>
        /// A new instance with the same property values as this instance.
        /// </returns>
        /// <remarks>
        /// This method is a shallow copy method.
        /// </remarks>
        public override object Clone()
        {
            LogicalExpression expression = new LogicalExpression();
            CloneTo(expression);
            return expression;
        }

        /// <summary>
        /// Returns whether the expression is valid.
        /// </summary>
        /// <param name="validationFailures">A collection to get information about the validation failures in.</param>
        /// <returns>
        /// <see langword="true" /> if the object is valid; otherwise <see langword="false" />.
        /// </returns>
        public override bool IsValid(Collection<string> validationFailures)
        {
            if (!base.IsValid(validationFailures) && (validationFailures == null))
            {
                return false;
            }

            if (LeftHandSide == null)
            {
                if (validationFailures == null)
                {
                    return false;
                }
                validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "LeftHandSide"));
            }
            else if (!LeftHandSide.IsValid(validationFailures) && (validationFailures == null))
            {
                return false;
            }

            if (new[] { ExpressionOperators.And, ExpressionOperators.Or, ExpressionOperators.Xor }.Contains(Operator.Operator))
            {
                if (RightHandSide == null)
                {
                    if (validationFailures == null)
                    {
                        return false;
                    }
                    validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "RightHandSide"));
                }
                else
                {
                    if (RightHandSide.Builder != null && RightHandSide.Builder.QueryType == null && LeftHandSide.Builder != null)
                    {
                        RightHandSide.Builder.QueryType = LeftHandSide.Builder.QueryType;
                        RightHandSide.Builder.Session = LeftHandSide.Builder.Session;
                    }

                    if (!RightHandSide.IsValid(validationFailures) && validationFailures == null)
                    {
                        return false;
                    }
                }
            }

            return ((validationFailures == null) || (validationFailures.Count == 0));
        }

        /// <summary>
        /// Writes XML representation of the current instance to the specified <see cref="XmlWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> to write to.</param>
        protected internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("LogicalExpression");
            base.WriteXml(writer);

            writer.WriteAttributeString("Operator", Operator.Operator.ToString());

            writer.WriteStartElement("LeftHandSide");
            LeftHandSide.WriteXml(writer);
            writer.WriteEndElement();

            if (RightHandSide != null)
            {
                writer.WriteStartElement("RightHandSide");
                RightHandSide.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Xml representation of the instance with the given <see cref="XPathNavigator" /> and <see cref="XmlNamespaceManager" />.
        /// </summary>
        /// <param name="xpathNavigator">The <see cref="XPathNavigator" /> representing the XML serialized instance.</param>
        /// <param name="namespaceManager">The <see cref="XmlNamespaceManager" /> that maps the namespace(s) used in the given <em>xpathNavigator</em>.</param>
        /// <param name="builder">The <see cref="ExpressionBuilder" /> that maps namespace(s).</param>
        /// <exception cref="XmlException">
        /// The Xml content does not contain a valid 'Operator' attribute in the 'LogicalExpression' element.
        /// </exception>
        protected internal override void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
        {
            base.ReadXml(xpathNavigator, namespaceManager, builder);
            if ((Operator == null) || ((int)Operator.Operator < 21 || (int)Operator.Operator > 24))
            {
                throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, "LogicalExpression", "Operator"));
            }
        }

        /// <summary>
        /// Returns whether this instance is equal to the other instance.  This is an alias to <see cref="M:Equals(LogicalExpression)" />.
        /// </summary>
        /// <param name="other">The other instance to check for equality.</param>
        /// <returns>
        /// <see langword="true" /> if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(LogicalExpression other)
        {
            return base.Equals(other);
        }

        /// <summary>
        /// Returns whether this instance is equal to the other instance.  This method checks whether the <paramref name="other">other parameter</paramref> is a <see cref="LogicalExpression" />, if so calls the <see cref="M:Equals(LogicalExpression)" />.
        /// </summary>
        /// <param name="other">The other instance to check for equality.</param>
        /// <returns>
        /// <see langword="true" /> if the <paramref name="other">other</paramref> parameter is a <see cref="LogicalExpression" />, and the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, <see langword="false" />.
        /// </returns>
        public override bool Equals(Expression other)
        {
            return Equals(other as LogicalExpression);
        }

        /// <summary>
        /// Returns whether this instance is equal to the other instance.  This method checks whether the <paramref name="other">other parameter</paramref> is a <see cref="LogicalExpression" />, if so calls the <see cref="M:Equals(LogicalExpression)" />.
        /// </summary>
        /// <param name="other">The other instance to check for equality.</param>
        /// <returns>
        /// <see langword="true" /> if the <paramref name="other">other</paramref> parameter is a <see cref="LogicalExpression" />, and the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, <see langword="false" />.
        /// </returns>
        public override bool Equals(CompoundExpression other)
        {
            return Equals(other as LogicalExpression);
        }

        /// <summary>
        /// Joins the instance (as left hand side) to the given <paramref name="rightHandSide">right hand side</paramref> with a <see cref="ExpressionOperators.And" /> operator and returns a new <see cref="LogicalExpression" />.
        /// </summary>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// A <see cref="LogicalExpression" /> joining two expressions by the <see cref="ExpressionOperators.And" /> operator.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>rightHandSide</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public LogicalExpression And(Expression rightHandSide)
        {
            if (rightHandSide == null)
            {
                throw new ArgumentNullException("rightHandSide");
            }
            return new LogicalExpression(this, rightHandSide, ExpressionOperator.And);
        }

        /// <summary>
        /// Returns a <see cref="LogicalExpression" /> joining the instance (as left hand side) and <see langword="null"/> (<em>Nothing</em> in Visual Basic) on the right hand side with a <see cref="ExpressionOperators.Not" /> operator.
        /// </summary>
        /// <returns>
        /// An <see cref="LogicalExpression" /> joining two expressions by the <see cref="ExpressionOperators.Not" /> operator.
        /// </returns>
        public LogicalExpression Not()
        {
            return new LogicalExpression(this, null, ExpressionOperator.Not);
        }

        /// <summary>
        /// Joins the instance (as left hand side) to the given <paramref name="rightHandSide">right hand side</paramref> with a <see cref="ExpressionOperators.Or" /> operator and returns a new <see cref="LogicalExpression" />.
        /// </summary>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// A <see cref="LogicalExpression" /> joining two expressions by the <see cref="ExpressionOperators.Or" /> operator.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>rightHandSide</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public LogicalExpression Or(Expression rightHandSide)
        {
            if (rightHandSide == null)
            {
                throw new ArgumentNullException("rightHandSide");
            }
            return new LogicalExpression(this, rightHandSide, ExpressionOperator.Or);
        }

        /// <summary>
        /// Joins the instance (as left hand side) to the given <paramref name="rightHandSide">right hand side</paramref> with a <see cref="ExpressionOperators.Xor" /> operator and returns a new <see cref="LogicalExpression" />.
        /// </summary>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// An <see cref="LogicalExpression" /> joining two expressions by the <see cref="ExpressionOperators.Xor" /> operator.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>rightHandSide</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public LogicalExpression Xor(Expression rightHandSide)
        {
            if (rightHandSide == null)
            {
                throw new ArgumentNullException("rightHandSide");
            }
            return new LogicalExpression(this, rightHandSide, ExpressionOperator.Xor);
        }

        /// <summary>
        /// Returns an <see cref="OrderExpression" /> joining the instance (as left hand side) and the given <paramref name="orderBy" /> on the right hand side with a <see cref="OrderDirection.Ascending" /> direction.
        /// </summary>
        /// <param name="orderBy">The <see cref="Criterion" /> to order by.</param>
        /// <returns>
        /// An <see cref="OrderExpression" /> the other by the <see cref="OrderExpression.OrderDirection" /> ordering.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>orderBy</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public OrderExpression OrderBy(CriterionExpression orderBy)
        {
            return OrderBy(orderBy, OrderDirection.Ascending);
        }

        /// <summary>
        /// Returns an <see cref="OrderExpression" /> joining the instance (as left hand side) and the given <paramref name="orderBy" /> on the right hand side with a <see cref="OrderDirection.Ascending" /> direction.
        /// </summary>
        /// <param name="orderBy">The <see cref="Criterion" /> to order by.</param>
        /// <returns>
        /// An <see cref="OrderExpression" /> the other by the <see cref="OrderExpression.OrderDirection" /> ordering.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>orderBy</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public OrderExpression OrderBy(FunctionExpression orderBy)
        {
            return OrderBy(orderBy, OrderDirection.Ascending);
        }

        /// <summary>
        /// Returns an <see cref="OrderExpression" /> joining the instance (as left hand side) and the given <paramref name="orderBy" /> on the right hand side with the given <paramref name="direction" /> direction.
        /// </summary>
        /// <param name="orderBy">The <see cref="Criterion" /> to order by.</param>
        /// <param name="direction">The <see cref="OrderDirection" /> ordering.</param>
        /// <returns>
        /// An <see cref="OrderExpression" /> the other by the <see cref="OrderExpression.OrderDirection" /> ordering.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>orderBy</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public OrderExpression OrderBy(CriterionExpression orderBy, OrderDirection direction)
        {
            if (orderBy == null)
            {
                throw new ArgumentNullException("orderBy");
            }
            return new OrderExpression(this, orderBy, direction);
        }

        /// <summary>
        /// Returns an <see cref="OrderExpression" /> joining the instance (as left hand side) and the given <paramref name="orderBy" /> on the right hand side with the given <paramref name="direction" /> direction.
        /// </summary>
        /// <param name="orderBy">The <see cref="Criterion" /> to order by.</param>
        /// <param name="direction">The <see cref="OrderDirection" /> ordering.</param>
        /// <returns>
        /// An <see cref="OrderExpression" /> the other by the <see cref="OrderExpression.OrderDirection" /> ordering.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <em>orderBy</em> was <see langword="null"/> (<em>Nothing</em> in Visual Basic).</exception>
        public OrderExpression OrderBy(FunctionExpression orderBy, OrderDirection direction)
        {
            if (orderBy == null)
            {
                throw new ArgumentNullException("orderBy");
            }
            return new OrderExpression(this, orderBy, direction);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}({2})", LeftHandSide, Operator.Operator, RightHandSide);
        }
    }
}
