/*
 * Represents one named member read from a business object, and is the node from which fluent
 * criteria are built. Its BaseExpression is either the builder, which is the query root, or
 * another criterion or select expression, so chains such as Address then City evaluate from the
 * root outward. GetValue first evaluates the base to get the object that owns the member, then
 * GetMemberValue reads the member and unwraps value holders. The comparison and function helpers
 * wrap this criterion, usually with a ConstantExpression bound to the same Builder, into
 * RelationExpression or FunctionExpression nodes. ReadXml and WriteXml mirror each other: the base
 * chain is written as nested BaseExpression elements, and reading falls back to the builder when
 * none is present.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;


using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Properties;


namespace Welrero.CommunicationCentre.Foundation.Query
{
	#region CriterionExpression
	/// <summary>
	/// The CriterionExpression represents an ObjectExpression which is directly translated to a member of an object.
	/// </summary>
	[Serializable, XmlRoot("Query", Namespace = "http://www.welrero.nl/schemas/expression/2007")]
	public class CriterionExpression : ObjectExpression, IEquatable<CriterionExpression>, IFunctionExpressionBase, IRelationExpressionBase, ISelectExpressionBase
	{
		#region Constructors
		/// <summary>
		/// Used by XML reading, Clone and Expression.GetExpression, which fill in MemberName and
		/// BaseExpression afterwards.
		/// </summary>
		internal CriterionExpression()
		{ }

		/// <summary>
		/// Passing the builder as base makes this a member of the query type itself; passing
		/// another criterion makes it a member of that criterion's value.
		/// </summary>
		internal CriterionExpression(string attributeName, Expression baseExpression)
			: this()
		{
			MemberName	= attributeName;
			BaseExpression	= baseExpression;
		}
		#endregion Constructors
		#region Properties
		/// <summary>
		/// Gets the name of the <see cref="ObjectExpression">ObjectExpression's</see> member.
		/// </summary>
		/// <value>The name of the <see cref="ObjectExpression">ObjectExpression's</see> member.</value>
		public string MemberName
		{
			get;
			// Set only by the constructor, CloneTo and ReadXml, so a criterion's member cannot be
			// changed through the public API once built.
			private set;
		}
		#endregion Properties
		#region Methods
		#region GetMemberValue
		/// <summary>
		/// Gets the value of corresponding class immediately.
		/// </summary>
		/// <param name="value">The <see cref="Object" /> on which to retrieve the value.</param>
		/// <returns>Returns the value of corresponding class</returns>
		public override object GetMemberValue(object value)
		{
			object obj2 = value;

			// Member is resolved by the base class; a missing or hidden member is treated as an
			// invalid expression rather than yielding null.
			if (Member != null && !Member.IsHidden)
			{
				// A null target yields null for instance members, so a chain such as Address then
				// City returns null when Address is null instead of failing; static members need
				// no target and are still read.
				if (value == null && !TypeHelper.IsStatic(Member.MemberInfo))
				{
					return null;
				}

				// Static members require a different way of getting property values
				obj2 = TypeHelper.GetValue(Member.MemberInfo, value);

				// In case the retrieved object is a Relation, we should return it's value
				IValueHolder valueHolder = obj2 as IValueHolder;

				// Relation members keep their target inside an IValueHolder; unwrapping here means
				// comparisons see the related object rather than the holder.
				if (valueHolder != null)
				{
					obj2 = valueHolder.Value;
				}
			}
			else
			{
				// Reached when the member cannot be resolved or is hidden; the message receives
				// the member name and the target's runtime type.
				throw new InvalidExpressionException(Welrero.CommunicationCentre.Foundation.Properties.Resources.InvalidExpressionInvalidMember, new object[] { MemberName, (value != null) ? value.GetType().FullName : string.Empty });
			}

			return obj2;
		}
		#endregion
		#region GetValue
		/// <summary>
		/// Gets the value of corresponding class.
		/// </summary>
		/// <param name="obj">The <see cref="BusinessObject" /> on which to retrieve the value.</param>
		/// <param name="session">The <see cref="Session" /> associated with the expression.</param>
		/// <returns>Returns the value of corresponding class</returns>
		public override object GetValue(BusinessObject obj, Session session)
		{
			// Defaults to the object passed in, which is the right owner when this criterion hangs
			// directly off the builder.
			object currentObj = obj;

			// A criterion base is evaluated first on the same object, and its result becomes the
			// owner of this member. Example: for City on Address on a Customer, City calls
			// Address.GetValue(customer), gets the address, then reads City from it.
			if ((Builder != BaseExpression) && (BaseExpression is CriterionExpression))
			{
				currentObj = BaseExpression.GetValue(obj, session);

				// A null intermediate stops the chain and yields null, so comparisons on deeper
				// members see null rather than an exception.
				if (currentObj == null)
				{
					return null;
				}
			}
			else if ((Builder != BaseExpression) && (BaseExpression is SelectExpression))
			{
				// A select base is evaluated the same way; its result is the object whose member
				// is read next.
				currentObj = BaseExpression.GetValue(obj, session);

				if (currentObj == null)
				{
					return null;
				}
			}
			else if (Builder.Session != session)
			{
				// Root case with a session not seen before: the builder adopts the evaluation
				// session so later Entity lookups can fall back to its schema; with the same
				// session this block is skipped.
				Builder.Session = session;

				// QueryType is replaced by the object's runtime type only when it is unset or the
				// object is not assignable to it, so a builder for a base type keeps that type
				// when a derived object is passed.
				if ((obj != null) && ((Builder.QueryType == null) || (!Builder.QueryType.IsAssignableFrom(obj.GetType()))))
				{
					Builder.QueryType = obj.GetType();
				}
			}

			// Every path ends here, reading this criterion's own member from the owner chosen
			// above.
			return GetMemberValue(currentObj);
		}
		#endregion GetValue
		#region Clone
		/// <summary>
		/// Creates a new System.Object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public override object Clone()
		{
			// Built through the internal constructor; CloneTo then copies the base chain,
			// description, name and member name into it.
			CriterionExpression exp = new CriterionExpression();

			CloneTo(exp);

			return exp;
		}

		/// <summary>
		/// Implements <see cref="Expression.CloneTo"/>
		/// </summary>
		/// <param name="clone"></param>
		protected override void CloneTo(Expression clone)
		{
			// The base classes copy their state first, which in Expression.CloneTo includes a deep
			// copy of BaseExpression, Description and Name.
			base.CloneTo(clone);

			CriterionExpression exp	= clone as CriterionExpression;

			if (!(clone is CriterionExpression))
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Resources.InvalidType, clone.GetType().Name, this.GetType().Name), "clone");
			}

			// MemberName has a private setter, so it is copied here on the clone rather than by
			// the base classes.
			exp.MemberName	= MemberName;
		}
		#endregion Clone
		#region IsValid
		/// <summary>
		/// Gets a value indicating whether the <see cref="Expression" /> represents a valid expression.
		/// When this is not the case and validationFailures is not null the Expression generated the <see cref="T:System.Collections.ObjectModel.Collection">Collection</see> will contain descriptions of the validation errors.
		/// </summary>
		/// <returns>True when the expression was interpreted to be valid, false when not.</returns>
		/// <param name="validationFailures">List of validation errors.</param>
		public override bool IsValid(Collection<string> validationFailures)
		{
			// When the base is invalid and no collection was given there is nowhere to record more
			// failures, so return early; with a collection, keep going so this criterion's own
			// failures are added too.
			if (!base.IsValid(validationFailures))
			{
				if (validationFailures == null)
				{
					return false;
				}
			}

			// A criterion without a member name cannot be evaluated or written meaningfully, so it
			// counts as a validation failure.
			if (string.IsNullOrEmpty(MemberName))
			{
				// Don't throw the exception, but add it to the list of validation errors
				if (validationFailures == null)
				{
					return false;
				}

				validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "MemberName"));
			}

			// With a collection, validity means the collection is empty; a collection that already
			// held failures from earlier checks also yields false.
			return ((validationFailures == null) || (validationFailures.Count == 0));
		}
		#endregion IsValid
		#region ReadXml/WriteXml
		/// <summary>
		/// Writes expression as an XML node to an XmlWriter.
		/// </summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			// Each criterion gets its own element; the base attributes and Member are written
			// before any child element because XmlWriter requires attributes to precede content.
			writer.WriteStartElement("CriterionExpression");

			base.WriteXml(writer);
			writer.WriteAttributeString("Member", MemberName);

			// Output the BaseExpression if it isn't the builder
			if (!(BaseExpression is ExpressionBuilder))
			{
				// Only non-builder bases are nested here; the builder is written once at the Query
				// root, and ReadXml restores it when this element is absent.
				writer.WriteStartElement("BaseExpression");

				BaseExpression.WriteXml(writer);


				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads in the expression from the <paramref name="xpathNavigator"/> that is provided.
		/// </summary>
		/// <param name="xpathNavigator">The <see cref="T:System.Xml.XPath.XPathNavigator">XPathNavigator</see> to read the expression from.</param>
		/// <param name="namespaceManager">The <see cref="T:System.Xml.IXmlNamespaceResolver">IXmlNamespaceResolver</see> that contains the namespaces for resolving the XML file.</param>
		/// <param name="builder"><see cref="ExpressionBuilder"/> to read expression to</param>
		protected internal override void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
		{
			// Description and Name are read by the base classes first.
			base.ReadXml(xpathNavigator, namespaceManager, builder);

			// Member is accepted either on this element or on its first child element, so both
			// layouts load.
			XPathNavigator attribute	= xpathNavigator.SelectSingleNode("@Member") ?? xpathNavigator.SelectSingleNode("*/@Member");

			// A missing or empty attribute leaves MemberName as it was, and IsValid then reports
			// it if it is empty.
			if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
			{
				MemberName	= attribute.Value;
			}

			// A nested criterion base is tried first, on this element or one level deeper,
			// matching the two Member layouts.
			XPathNavigator baseExpressionNode = xpathNavigator.SelectSingleNode("e:BaseExpression/e:CriterionExpression", namespaceManager) ?? xpathNavigator.SelectSingleNode("*/e:BaseExpression/e:CriterionExpression", namespaceManager);

			if (baseExpressionNode != null)
			{
				// Read a criterion as the BaseExpression
				BaseExpression = new CriterionExpression();

				// Reading recurses, so a chain of any depth is rebuilt with every level sharing
				// the same builder.
				BaseExpression.ReadXml(baseExpressionNode, namespaceManager, builder);
			}
			else
			{
				// Next a select base is tried, with the same two layouts.
				baseExpressionNode = xpathNavigator.SelectSingleNode("e:BaseExpression/e:SelectExpression", namespaceManager) ?? xpathNavigator.SelectSingleNode("*/e:BaseExpression/e:SelectExpression", namespaceManager);

				// Without a criterion or select base, the criterion hangs off the builder passed
				// in, which is the case WriteXml leaves out.
				if (baseExpressionNode != null)
				{
					BaseExpression	= new SelectExpression();

					BaseExpression.ReadXml(baseExpressionNode, namespaceManager, builder);
				}
				else
				{
					// Otherwise use the Builder unless otherwise specified
					BaseExpression = builder;
				}
			}
		}
		#endregion ReadXml/WriteXml
		#region IEquatable members
		/// <summary>
		/// Indicates whether the current instance represents a CriterionExpression.
		/// </summary>
		/// <returns>Returns true if this instance has the same value as the value parameter; otherwise, false.</returns>
		/// <param name="other">The object to compare with the current instance.</param>
		public bool Equals(CriterionExpression other)
		{
			if (other == null)
			{
				return false;
			}

			// Two criteria are equal only if their names, resolved members and whole base chains
			// are equal; the base comparison recurses through each level's Equals.
			if (!object.Equals(Name, other.Name))
			{
				return false;
			}

			if (!object.Equals(Member, other.Member))
			{
				return false;
			}

			if (!object.Equals(BaseExpression, other.BaseExpression))
			{
				return false;
			}

			// Finally defers to the base class comparison for its own fields.
			return base.Equals(other);
		}

		/// <summary>
		/// Indicates whether this instance represents the specified Object. If obj is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns false.
		/// </summary>
		/// <returns> True, if this instance perfectly represents the same value as the argument obj; otherwise, false.</returns>
		/// <param name="obj">The object to compare with the current instance.</param>
		public override bool Equals(object obj)
		{
			// Any object that is not a CriterionExpression, including null, reaches the typed
			// overload as null and gives false.
			return Equals(obj as CriterionExpression);
		}

		/// <summary>
		/// Indicates whether the current instance represents the specified <see cref="Expression"/>. 
		/// If obj is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns false.
		/// </summary>
		/// <returns><c>true</c>, if this instance perfectly represents the same value as the argument <paramref name="other"/>; otherwise, <c>false</c>.</returns>
		/// <param name="other">The expression to compare with the current instance.</param>
		public override bool Equals(Expression other)
		{
			return Equals(other as CriterionExpression);
		}
		#endregion IEquatable members
		#region Hashcode
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Seeded with the type's hash so that other expression kinds built from the same parts
			// hash differently; each non-null part is then XORed in.
			int hashCode = typeof(CriterionExpression).GetHashCode();

			if (BaseExpression != null)
			{
				hashCode	^= BaseExpression.GetHashCode();
			}

			if (Builder != null)
			{
				hashCode	^= Builder.GetHashCode();
			}

			if (Entity != null)
			{
				hashCode	^= Entity.GetHashCode();
			}

			if (Member != null)
			{
				hashCode	^= Member.GetHashCode();
			}

			if (MemberName != null)
			{
				hashCode	^= MemberName.GetHashCode();
			}

			return hashCode;
		}
		#endregion HashCode

		#region FunctionExpression Methods
		/// <summary>
		/// Creates a <see cref="FunctionExpression"/> that returns the number of items of the collection to which this <see cref="CriterionExpression"/> pertains.
		/// </summary>
		/// <returns>A new <see cref="FunctionExpression"/>.</returns>
		public FunctionExpression Count()
		{
			// Without a filter, every element of the collection held by this member is counted.
			return new FunctionExpression(this, ExpressionOperator.Count);
		}

		/// <summary>
		/// Creates a <see cref="FunctionExpression"/> that returns the number of items of the collection to which this <see cref="CriterionExpression"/> pertains that conform to the supplied <paramref name="collectionElementQuery"/>.
		/// </summary>
		/// <param name="collectionElementQuery">The <see cref="Expression"/> that the items of the collection have to comply to.</param>
		/// <returns>A new <see cref="FunctionExpression"/>.</returns>
		public FunctionExpression Count(Expression collectionElementQuery)
		{
			if (collectionElementQuery == null)
			{
				throw new ArgumentNullException("collectionElementQuery");
			}

			// The filter becomes the function's single argument.
			return new FunctionExpression(this, ExpressionOperator.Count, new object[] { collectionElementQuery });
		}

		/// <summary>
		/// Creates a <see cref="FunctionExpression"/> for the <see cref="CriterionExpression"/> as a comparitor to the <see cref="ExpressionOperator.Extract"/> value.
		/// </summary>
		/// <param name="xpath">The xpath to match the <see cref="CriterionExpression">criterion</see> against.</param>
		/// <param name="prefixesAndNamespaces">The prefixes and namespace pairs.</param>
		/// <returns><see cref="FunctionExpression" /> that represents a call to ExtractXmlFragment.</returns>
		public FunctionExpression Extract(string xpath, params string[] prefixesAndNamespaces)
		{
			// The XPath and the prefix and namespace list are passed to the function expression as
			// given.
			return new FunctionExpression(this, ExpressionOperator.Extract, xpath, prefixesAndNamespaces);
		}

		/// <summary>
		/// Creates a <see cref="FunctionExpression"/> for the comparevalue as a comparitor to the <see cref="ExpressionOperator.Extract"/> value.
		/// </summary>
		/// <param name="xpath"><see cref="XPathExpression" /> that defines the expression against which to create the extractfunction.</param>
		/// <param name="prefixesAndNamespaces">The prefixes and namespace pairs.</param>
		/// <returns>A new <see cref="FunctionExpression"/>.</returns>
		public FunctionExpression Extract(XPathExpression xpath, params string[] prefixesAndNamespaces)
		{
			return new FunctionExpression(this, ExpressionOperator.Extract, xpath, prefixesAndNamespaces);
		}

		/// <summary>
		/// Creates a comparevalue as a <see cref="FunctionExpression"/> for the <see cref="CriterionExpression"/> as a comparitor to the <see cref="ExpressionOperator.ExtractSingleValue"/> value.
		/// </summary>
		/// <param name="xpath">The xpath to match the <see cref="CriterionExpression">criterion</see> against.</param>
		/// <param name="prefixesAndNamespaces">The prefixes and namespace pairs.</param>
		/// <returns><see cref="FunctionExpression" /> that represents a call to ExtractXmlFragment.</returns>
		public FunctionExpression ExtractSingleValue(string xpath, params string[] prefixesAndNamespaces)
		{
			// Same shape as Extract, but with the ExtractSingleValue operator.
			return new FunctionExpression(this, ExpressionOperator.ExtractSingleValue, xpath, prefixesAndNamespaces);
		}

		/// <summary>
		/// Creates a <see cref="FunctionExpression"/> for the comparevalue as a comparitor to the <see cref="ExpressionOperator.ExtractSingleValue"/> value.
		/// </summary>
		/// <param name="xpath"><see cref="XPathExpression" /> that defines the expression against which to create the extractfunction.</param>
		/// <param name="prefixesAndNamespaces">The prefixes and namespace pairs.</param>
		/// <returns>A new <see cref="FunctionExpression"/>.</returns>
		public FunctionExpression ExtractSingleValue(XPathExpression xpath, params string[] prefixesAndNamespaces)
		{
			return new FunctionExpression(this, ExpressionOperator.ExtractSingleValue, xpath, prefixesAndNamespaces);
		}

        /// <summary>
        /// Creates a <see cref="FunctionExpression"/> that truncates a DateTime value right of the specified <paramref name="dateTimePart"/>,
        /// i.e. the lower order date components are put to a neutral value.
        /// </summary>
        /// <param name="dateTimePart">The <see cref="DateTimePart">date time part</see>.</param>
        /// <returns>A new <see cref="FunctionExpression" /> encapsulating a datetime-truncate function-call. It is advisable to wrap this instance into a <see cref="RelationExpression"/> to compare it with a DateTime value.</returns>
		public FunctionExpression Truncate(DateTimePart dateTimePart)
		{
            // The DateTimePart is the function's only argument.
            return new FunctionExpression(this, ExpressionOperator.Truncate, dateTimePart);
		}
		#endregion FunctionExpression methods

		#region RelationExpression Methods - Comparative helpers

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> lies between the specified values, both values inclusive.
		/// </summary>
		/// <param name="lowerBound">The inclusive lower bound.</param>
		/// <param name="upperBound">The inclusive upper bound.</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the Between compare operation.</returns>
		public RelationExpression Between(IComparable lowerBound, IComparable upperBound)
		{
			// The two-bound form is inclusive on both ends: Between(1, 10) accepts 1 and 10.
			return Between(lowerBound, upperBound, true);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> lies between the specified values, both bounds inclusive or exclusive based on the inculsive value parameter.
		/// </summary>
		/// <param name="lowerBound">the lower bound</param>
		/// <param name="upperBound">the upper bound</param>
		/// <param name="inclusive">whether to include the lower and upper bounds (true) or exclude (false)</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the Between compare operation.</returns>
		public RelationExpression Between(IComparable lowerBound, IComparable upperBound, bool inclusive)
		{
			// Both bounds are required; a null bound throws before any expression is built.
			if (lowerBound == null)
			{
				throw new ArgumentNullException("lowerBound");
			}

			if (upperBound == null)
			{
				throw new ArgumentNullException("upperBound");
			}

			// Bounds and flag are packed into one IComparable array constant in the order lower,
			// upper, inclusive; the bool qualifies because bool implements IComparable.
			return new RelationExpression(this, new ConstantExpression(new IComparable [] { lowerBound, upperBound, inclusive }, Builder) , ExpressionOperator.Between);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> does not match the specified pattern.
		/// </summary>
		/// <param name="pattern">The regular expression pattern to test the <see cref="CriterionExpression"/> for.</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the does-not-match compare operation.</returns>
		public RelationExpression DoesNotMatch(string pattern)
		{
			// The pattern is stored as a plain string constant tied to this criterion's builder;
			// no pattern check happens here.
			return new RelationExpression(this, new ConstantExpression(pattern, Builder), ExpressionOperator.DoesNotMatch);
		}

		/// <summary>
		/// Creates an expression to test whether the collection holding the Criterion matches the query object.
		/// </summary>
		/// <param name="collectionElementQuery">The <see cref="Expression"/> that the members of the collection have to comply to.</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the Exists compare operation.</returns>
		public RelationExpression Exists(Expression collectionElementQuery)
		{
			if (collectionElementQuery == null)
			{
				throw new ArgumentNullException("collectionElementQuery");
			}

			// The element query is used directly as the right-hand side instead of being wrapped
			// in a constant.
			return new RelationExpression(this, collectionElementQuery, ExpressionOperator.Exists);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is greater than the specified value.
		/// </summary>
		/// <param name="value">The value the <see cref="CriterionExpression"/> is to be compared with.</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the GreaterThan compare operation.</returns>
		public RelationExpression GreaterThan(IComparable value)
		{
			// Like the other comparison helpers, the value is wrapped in a ConstantExpression tied
			// to the same Builder, so both sides of the relation share one query root.
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.GreaterThan);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is greater than or equal to the specified value.
		/// </summary>
		/// <param name="value">The value the <see cref="CriterionExpression"/> is to be compared with.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the GreaterThanOrEqual compare operation.</returns>
		public RelationExpression GreaterThanOrEqual(IComparable value)
		{
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.GreaterThanOrEqual);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> includes at least one of the values in the specified collection.
		/// </summary>
		/// <param name="values">A collection of all the <see cref="IComparable"/> elements that must be found in the collection to which this instance pertains.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the In compare operation.</returns>
		public RelationExpression In(IEnumerable values)
		{
			// A null collection throws; an empty one is accepted and wrapped as it is.
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			return new RelationExpression(this, new ConstantExpression(values, Builder), ExpressionOperator.In);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is identical to the specified value.
		/// </summary>
		/// <param name="value">The value to check identicalness against.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the Identity compare operation.</returns>
        public RelationExpression Is(object value)
		{
			// Takes object rather than IComparable, so values without an ordering, such as
			// business objects, can be compared by identity.
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.Is);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is not identical to the specified value.
		/// </summary>
		/// <param name="value">The value to check identicalness against.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the IsNot compare operation.</returns>
		public RelationExpression IsNot(object value)
		{
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.IsNot);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is not <see langword="null"/>.
		/// </summary>
		/// <returns>A new <see cref="RelationExpression"/> that represents the IsNotNull compare operation.</returns>
		public RelationExpression IsNotNull()
		{
			// No right-hand side is needed, so null is passed and the operator alone decides the
			// test.
			return new RelationExpression(this, null, ExpressionOperator.IsNotNull);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is <see langword="null"/>.
		/// </summary>
		/// <returns>A new <see cref="RelationExpression"/> that represents the IsNull compare operation.</returns>
		public RelationExpression IsNull()
		{
			return new RelationExpression(this, null, ExpressionOperator.IsNull);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is less than the specified value.
		/// </summary>
		/// <param name="value">The value to check against.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the LessThan compare operation.</returns>
		public RelationExpression LessThan(IComparable value)
		{
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.LessThan);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> is less than or equal to the specified value.
		/// </summary>
		/// <param name="value">The value to chec against.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the LessThanOrEqual compare operation.</returns>
		public RelationExpression LessThanOrEqual(IComparable value)
		{
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.LessThanOrEqual);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> contains the specueified value as part of itself.
		/// I.e. if the <see cref="CriterionExpression">criterionexpression</see> is "Hello" the query Criterion.Like("ell") will yield true;.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>A <see cref="RelationExpression"/> that reperesents the Like compare operation.</returns>
		public RelationExpression Like(IComparable value)
		{
			return new RelationExpression(this, new ConstantExpression(value, Builder), ExpressionOperator.Like);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> matches the specified pattern.
		/// </summary>
		/// <param name="pattern">The matching pattern to use.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the Matches compare operation.</returns>
		public RelationExpression Matches(string pattern)
		{
			return new RelationExpression(this, new ConstantExpression(pattern, Builder), ExpressionOperator.Matches);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> does not lie between the specified values, both values inclusive.
		/// </summary>
		/// <param name="lowerBound">The inclusive lower bound.</param>
		/// <param name="upperBound">The inclusive upper bound.</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the NotBetween compare operation.</returns>
		public RelationExpression NotBetween(IComparable lowerBound, IComparable upperBound)
		{
			// Defaults to inclusive bounds, matching Between.
			return NotBetween(lowerBound, upperBound, true);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> does not lie between the specified values, both bounds inclusive or exclusive based on the inculsive value parameter.
		/// </summary>
		/// <param name="lowerBound">the lower bound</param>
		/// <param name="upperBound">the upper bound</param>
		/// <param name="inclusive">whether to include the lower and upper bounds (true) or exclude (false)</param>
		/// <returns>A <see cref="RelationExpression"/> that represents the NotBetween compare operation.</returns>
		public RelationExpression NotBetween(IComparable lowerBound, IComparable upperBound, bool inclusive)
		{
			if (lowerBound == null)
			{
				throw new ArgumentNullException("lowerBound");
			}

			if (upperBound == null)
			{
				throw new ArgumentNullException("upperBound");
			}

			// Same packed layout as Between: lower, upper, inclusive.
			return new RelationExpression(this, new ConstantExpression(new IComparable [] { lowerBound, upperBound, inclusive }, Builder), ExpressionOperator.NotBetween);
		}

		/// <summary>
		/// Creates an expression to test whether the <see cref="CriterionExpression"/> does not include at least one of the values in the specified collection.
		/// </summary>
		/// <param name="values">A collection of all the values that must pass the test.</param>
		/// <returns>A new <see cref="RelationExpression"/> that represents the NotIn compare operation.</returns>
		public RelationExpression NotIn(IEnumerable values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			return new RelationExpression(this, new ConstantExpression(values, Builder), ExpressionOperator.NotIn);
		}

		#endregion RelationExpression methods

		/// <summary>
		/// Defines a search expression on the collection with the specified <paramref name="collectionElementQuery"/>.
		/// </summary>
		/// <param name="collectionElementQuery">The <see cref="Expression"/> that will search the collection.</param>
		/// <returns>A new <see cref="SelectExpression"/>.</returns>
		public SelectExpression SelectWhere(Expression collectionElementQuery)
		{
			if (collectionElementQuery == null)
			{
				throw new ArgumentNullException("collectionElementQuery");
			}

			// Returns a SelectExpression rather than a relation, so the result can serve as the
			// BaseExpression of further criteria, a case GetValue and ReadXml both handle.
			return new SelectExpression(this, collectionElementQuery);
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
		public override string ToString()
		{
			// Prints the base chain followed by the member in brackets; a criterion on the builder
			// shows the builder's text then ["City"], and nested criteria print left to right.
			return string.Format(CultureInfo.InvariantCulture, "{0}[\"{1}\"]", BaseExpression, MemberName);
		}

		#endregion Methods
	}
	#endregion CriterionExpression
}
