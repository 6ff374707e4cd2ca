/*
 * Holds the root of an expression tree: the business object type being queried, where and how
 * transient objects are searched, the session used for evaluation and an ordered list of view
 * expressions that shape the results. Criteria point to the builder as their base and it returns
 * itself as Builder, so every node reaches the same session and type. The mapping Entity for the
 * query type is looked up lazily from the current mapping schema or the session's schema and
 * cached until QueryType changes. When serialized it contributes attributes on the Query element
 * and a View element listing each view expression with its ordinal and result limit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;


namespace Welrero.CommunicationCentre.Foundation.Query
{
	#region ExpressionBuilder
	/// <summary>
	/// The ExpressionBuilder manages a typed expression tree and exposes a fluent interface for usability
	/// </summary>
	[Serializable]
	[XmlRoot("Query", Namespace = "http://www.welrero.nl/schemas/expression/2007")]
	public class ExpressionBuilder : ObjectExpression, IEquatable<ExpressionBuilder>
	{
		#region Fields
		/// <summary>
		/// Kept in a field so the QueryType setter can drop the cached entity when the type
		/// changes.
		/// </summary>
		private Type _queryType;
		/// <summary>
		/// Session and entity are not serialized; after deserialization a session must be supplied
		/// again, for example through Initialize, before Entity can fall back to the session's
		/// schema.
		/// </summary>
		[NonSerialized]
		private Session _session;
		[NonSerialized]
		private Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity _entity;

		/// <summary>
		/// Holds the copy only while Clone is running; see Clone.
		/// </summary>
		private ExpressionBuilder _clone;

		/// <summary>
		/// Guards IsValid against re-entry while this builder is being validated.
		/// </summary>
		private bool _isValidating = false;
		#endregion

		#region Properties

		/// <summary>
		/// A new random identifier for each instance; it is not read from or written to XML, and
		/// Clone gives the copy its own.
		/// </summary>
		public Guid Id
		{
			get;
			set;
		}

		#endregion Properties

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionBuilder"/> class.
		/// </summary>
		public ExpressionBuilder()
		{
			Id = Guid.NewGuid();
			// Defaults: query both locations and include all transient objects; View always
			// exists, so callers can add to it without null checks.
			QueryLocation = Welrero.CommunicationCentre.Foundation.Query.QueryLocations.Both;
			Transience = Welrero.CommunicationCentre.Foundation.Query.Transience.All;
            View = new Collection<ViewExpression>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionBuilder"/> class.
		/// </summary>
		/// <param name="queryType">Type of the query.</param>
		public ExpressionBuilder(Type queryType)
			: this()
		{
			Id = Guid.NewGuid();
			// Set through the field; the entity cache is still empty on a new instance, so the
			// setter's reset is not needed.
			_queryType	= queryType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionBuilder"/> class.
		/// </summary>
		/// <param name="queryType">Type of the query.</param>
		/// <param name="location">The location in which to query.</param>
		/// <param name="transience">determines whether transient objects are included.</param>
		public ExpressionBuilder(Type queryType, QueryLocations location, Transience transience)
			: this(queryType)
		{
			Id = Guid.NewGuid();
			QueryLocation		= location;
			Transience			= transience;
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Gets or sets the type of the query.
		/// </summary>
		/// <value>The type of the query.</value>
		public Type QueryType
		{
			get
			{
				return _queryType;
			}

			set
			{
				// Changing the type invalidates the cached Entity, which is looked up again on
				// next access; setting the same type keeps the cache.
				if (_queryType != value)
				{
					_queryType	= value;
					_entity		= null;
				}
			}
		}

		/// <summary>
		/// Gets a list of view expressions.
		/// </summary>
		/// <value>The view.</value>
		public Collection<ViewExpression> View
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods
		#region Builder
		/// <summary>
		/// Returns the ExpressionBuilder associated with the expression.
		/// </summary>
		public override ExpressionBuilder Builder
		{
			get
			{
				// The builder is its own root, which is how a criterion's GetValue recognizes that
				// its base is the query root.
				return this;
			}
		}

		/// <summary>
		/// Gets or sets how to treat the query.  Local only will return a query list unrelated to the Client / Server context.
		/// </summary>
		public QueryLocations QueryLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the intended session against which the Builder is to be executed.
		/// </summary>
		public Session Session
		{
			get
			{
				return _session;
			}
			set
			{
				_session	= value;
			}
		}

		/// <summary>
		/// Gets or sets a strategy to handle transient objects.  By default All.
		/// </summary>
		public Transience Transience
		{
			get;
			set;
		}
		#endregion Builder

		#region IsValueExpression
		/// <summary>
		/// returns false since the builder is not a value expression.
		/// </summary>
		/// <returns>Always false for an ExpressionBuilder</returns>
		public override bool IsValueExpression()
		{
			return false;
		}
		#endregion IsValueExpression

		#region Entity
		/// <summary>
		/// Gets the Entity from the MappingSchema that represents the type of the Query (or the BusinessObject type)
		/// </summary>
		/// <exception cref="T:System.InvalidOperationException">If schema is not initialized and no Session has been set.</exception>
		public override Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity Entity
		{
			get
			{
				// Reading Entity on a disposed builder throws instead of returning a stale value.
				if (IsDisposed)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_GetProperty, "Entity", this.GetType().Name));
				}

                if (_entity != null)
				{
					return _entity;
				}

				// Without a query type there is nothing to look up, so null is returned and
				// IsValid reports a missing Entity.
				if (_queryType == null)
				{
					return null;
				}

				// Use the current MappingSchema. When no Schema is available, the Session can be used to try to find one.
				MappingSchema schema = MappingSchema.Current;

				// The current mapping schema takes precedence; the session's schema is used only
				// when there is none, and without either the lookup cannot proceed.
				if (schema == null)
				{
					// Try to find it through the Session
					if (_session == null)
					{
						throw new InvalidOperationException("Expression has not been initialized properly");
					}

					schema	= _session.Schema;
				}

				// The result is cached, so later reads skip the schema even if the current schema
				// changes; only a QueryType change clears it.
				_entity	= schema.EntitySchema.GetEntityForType(_queryType);

				return _entity;
			}
		}
		#endregion Entity

		#region Initialize
		/// <summary>
		/// Initializes the specified session.
		/// </summary>
		/// <param name="session">The session.</param>
		public override void Initialize(Session session)
		{
			// Overrides the base so that initializing the builder only sets its Session.
			this.Session = session;
		}
		#endregion Initialize

		#region Clone
		/// <summary>
		/// Creates a clone of the Expression.
		/// </summary>
		/// <returns>A clone of the current expression.</returns>
		public override object Clone()
		{
			// While a copy is in progress _clone holds it, so a re-entrant Clone reached from the
			// view expressions below returns that same copy instead of starting another one and
			// looping.
			if (_clone != null)
			{
				return _clone;
			}

			_clone	= new ExpressionBuilder();

			// The cached entity and the session are shared with the copy, not cloned.
			_clone._entity			= _entity;
			_clone.Description		= Description;
			_clone.Name				= Name;
			_clone._session			= _session;
			_clone.QueryLocation	= QueryLocation;
			_clone._queryType		= _queryType;
			_clone.Transience		= Transience;

			// Each view expression is cloned, so changing the copy's views leaves this builder's
			// list untouched.
			if ((View != null) && (View.Count > 0))
			{
				foreach (ViewExpression expr in View)
				{
					_clone.View.Add(expr.Clone() as ViewExpression);
				}
			}

			ExpressionBuilder result	= _clone;

			// Cleared before returning so the next Clone call builds a fresh copy.
			_clone						= null;

			return result;
		}
		#endregion Clone

		#region IsValid
		/// <summary>
		/// Gets a value indicating whether the Expression represents a valid expression.
		/// </summary>
		/// <returns>True when the expression was interpreted to be valid, false when not.</returns>
		public override bool IsValid(Collection<string> validationFailures)
		{
			// View expressions may lead back to this builder; returning true on re-entry keeps
			// their validation from repeating these checks and adding duplicate messages.
			if (_isValidating)
			{
				// Skip revalidation of the same expression, otherwise we might end up with a lot of validation failure duplicates
				return true;
			}

			_isValidating	= true;

			if (this.QueryType == null)
			{
				// Don't throw the exception, but add it to the list of validation errors
				if (validationFailures == null)
				{
					// Every early return clears the flag; otherwise later IsValid calls would
					// return true without checking.
					_isValidating	= false;

					return false;
				}

				validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MissingPropertyValue, this.GetType().Name, "QueryType"));
			}
			else if (!typeof(BusinessObject).IsAssignableFrom(this.QueryType))
			{
				if (validationFailures == null)
				{
					_isValidating	= false;

					return false;
				}

				// A type outside the BusinessObject hierarchy cannot be mapped, so it is reported
				// as unsupported along with its name.
				validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Unsupported, this.GetType().Name, "QueryType", QueryType.Name));
			}

			// A session is required here even though Entity can also come from the current mapping
			// schema.
			if (this.Session == null)
			{
				// Don't throw the exception, but add it to the list of validation errors
				if (validationFailures == null)
				{
					_isValidating	= false;

					return false;
				}

				validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MissingPropertyValue, this.GetType().Name, "Session"));
			}

			// Reading Entity may perform and cache the schema lookup as a side effect.
			if (((_entity == null) && (this.Session == null) && (MappingSchema.Current == null)) || (this.Entity == null))
			{
				// Don't throw the exception, but add it to the list of validation errors
				if (validationFailures == null)
				{
					_isValidating	= false;

					return false;
				}

				validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MissingPropertyValue, this.GetType().Name, "Entity"));
			}

			if (View != null)
			{
				foreach (ViewExpression viewExpression in View)
				{
					// Empty slots and views without an expression are skipped rather than
					// reported.
					if (viewExpression == null || viewExpression.Expression == null)
					{
						continue;
					}

					// Failures from view expressions go into the same collection; without a
					// collection the first invalid view ends validation.
					if (!viewExpression.Expression.IsValid(validationFailures))
					{
						if (validationFailures == null)
						{
							_isValidating	= false;

							return false;
						}
					}
				}
			}

			_isValidating	= false;

			// As in the other overrides, a collection that already holds entries counts as
			// invalid.
			return (validationFailures == null) || (validationFailures.Count == 0);
		}
		#endregion IsValid
		#region ReadXml/WriteXml
		/// <summary>
		/// Reads in the expression from the <paramref name="xpathNavigator">navigator</paramref> that is provided.
		/// </summary>
		/// <param name="xpathNavigator"><see cref="XPathNavigator"/> to read the expression from.</param>
		/// <param name="namespaceManager"><see cref="IXmlNamespaceResolver"/> that contains the namespaces for resolving the XML file.</param>
		/// <param name="builder"><see cref="ExpressionBuilder"/> to read expression to.</param>
		protected internal override void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
		{
			// Name and Description are read first, then the builder's own attributes.
			base.ReadXml(xpathNavigator, namespaceManager, builder);

			// Try the old XML format first, then the new version
			XPathNavigator attribute	= xpathNavigator.SelectSingleNode("@QueryType");

			// QueryType is the current attribute name; BusinessObjectTypeName is read only when
			// QueryType is absent.
			if (attribute == null)
			{
				attribute	= xpathNavigator.SelectSingleNode("@BusinessObjectTypeName");
			}

			if ((attribute != null) && !string.IsNullOrEmpty(attribute.Value))
			{
				// Type.GetType is asked to throw on a missing type and to ignore case, so an
				// unresolvable name fails the load instead of leaving QueryType null.
				QueryType	= Type.GetType(attribute.Value, true, true);
			}

			attribute	= xpathNavigator.SelectSingleNode("@QueryLocation");

			// The boolean QueryLocalOnly is read only when QueryLocation is missing, mapping true
			// to Local and false to Both; without either attribute the constructor default Both
			// stays.
			if (attribute == null)
			{
				attribute	= xpathNavigator.SelectSingleNode("@QueryLocalOnly");

				if (attribute != null)
				{
					QueryLocation = (attribute.ValueAsBoolean) ? QueryLocations.Local : QueryLocations.Both;
				}
			}
			else
			{
                // Parsed case-insensitively; an unknown name makes Enum.Parse throw.
                QueryLocation = (QueryLocations)Enum.Parse(typeof(QueryLocations), attribute.Value, true);
			}

			attribute	= xpathNavigator.SelectSingleNode("@Transience");

			if (attribute != null)
			{
				Transience								= (Transience)Enum.Parse(typeof(Transience), attribute.Value, true);
			}

			// Views are read from the View child in document order and sorted by their Ordinal
			// afterwards.
			XPathNodeIterator nodes	= xpathNavigator.Select("e:View/e:ViewExpression", namespaceManager);

			// Sized to the node count so each view lands at its one-based position minus one.
			KeyValuePair<int, ViewExpression>[] list	= new KeyValuePair<int, ViewExpression>[nodes.Count];

			while (nodes.MoveNext())
			{
				XPathNavigator node			= nodes.Current;
				// A missing Ordinal sorts last; one that does not parse becomes 0, because
				// TryParse sets its output to 0 on failure, and so sorts first.
				int ordinal					= Int32.MaxValue;
				XPathNavigator orderingNode	= node.SelectSingleNode("@Ordinal");

				if (orderingNode != null)
				{
					Int32.TryParse(orderingNode.Value, out ordinal);
				}

				// A missing MaxResults means 1, the same default ExpressionBuilderHelper uses; an
				// unparsable value becomes 0.
				int maxResults				= 1;

				XPathNavigator maxRes		= node.SelectSingleNode("@MaxResults");

				if (maxRes != null)
				{
					Int32.TryParse(maxRes.Value, out maxResults);
				}

				// The view's first child element is its expression; its local name picks the class
				// through GetExpression, and it is read with the same builder as root.
				XPathNavigator exprNode		= node.SelectSingleNode("*");
				Expression expr				= null;

				if (exprNode != null)
				{
					expr					= GetExpression(exprNode.LocalName);

					expr.ReadXml(exprNode, namespaceManager, builder);
				}

				ViewExpression viewExpr		= new ViewExpression(expr, maxResults);

				list[nodes.CurrentPosition - 1]	= new KeyValuePair<int, ViewExpression>(ordinal, viewExpr);
			}

			// OrderBy is stable, so views with equal ordinals keep document order. Example:
			// ordinals 2, missing and 0, in that order, end up as 0, 2, missing.
			foreach (KeyValuePair<int, ViewExpression> pair in list.OrderBy(pair => pair.Key))
			{
				// Views are appended to the existing list, so reading into a builder that already
				// has views keeps those in front.
				View.Add(pair.Value);
			}
		}

		/// <summary>
		/// Writes expression as an XML node to an XmlWriter.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		protected internal override void WriteXml(XmlWriter writer)
		{
			WriteXml(writer, null);
		}

		/// <summary>
		/// Writes expression as an XML node to an XMLWriter with optionally a new name.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="elementName">Name of the XML node.</param>
		protected internal override void WriteXml(XmlWriter writer, string elementName)
		{
			// Name and Description go first as attributes of the Query element; nothing here opens
			// an element.
			base.WriteXml(writer, elementName);

			if (QueryType != null)
			{
				// The assembly-qualified name is cut after the assembly name, dropping version,
				// culture and key. Example: for "Shop.Order, Shop.Model, Version=...,
				// Culture=neutral, PublicKeyToken=...", FullName has 10 characters, the search
				// starts at index 11, finds the comma after Shop.Model, and "Shop.Order,
				// Shop.Model" is written.
				string typeInfo		= QueryType.AssemblyQualifiedName;
				int versionStart	= typeInfo.IndexOf(',', QueryType.FullName.Length + 1);

				writer.WriteAttributeString("QueryType", typeInfo.Substring(0, versionStart));
			}

			// Enum names are written so that ReadXml can parse them back.
			writer.WriteAttributeString("QueryLocation", QueryLocation.ToString());
			writer.WriteAttributeString("Transience", Transience.ToString());
		}
		#endregion ReadXml/WriteXml
		#endregion Methods

		#region IEquatable<ExpressionBuilder> members
		/// <summary>
		/// Indicates whether the current instance represents the specified ExpressionBuilder.
		/// </summary>
		/// <returns>Returns true if this instance has the same value as the value parameter; otherwise, false.</returns>
		/// <param name="other">The object to compare with the current instance.</param>
		public bool Equals(ExpressionBuilder other)
		{
			if (other == null)
			{
				return false;
			}

			// Builders are equal when they map to the same entity and query type; reading Entity
			// here can trigger the schema lookup.
			if (!object.Equals(this.Entity, other.Entity))
			{
				return false;
			}

			if (!object.Equals(this.QueryType, other.QueryType))
			{
				return false;
			}

			return base.Equals(other);
		}

		/// <summary>
		/// Indicates whether the current instance represents the specified <see cref="Expression"/>. 
		/// If obj is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns false.
		/// </summary>
		/// <returns><c>true</c>, if this instance perfectly represents the same value as the argument <paramref name="other"/>; otherwise, <c>false</c>.</returns>
		/// <param name="other">The expression to compare with the current instance.</param>
		public override bool Equals(Expression other)
		{
			return Equals(other as ExpressionBuilder);
		}

		/// <summary>
		/// Indicates whether this instance represents the specified Object. If obj is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns false.
		/// </summary>
		/// <returns> True, if this instance perfectly represents the same value as the argument obj; otherwise, false.</returns>
		/// <param name="obj">The object to compare with the current instance.</param>
		public override bool Equals(object obj)
		{
			return Equals(obj as ExpressionBuilder);
		}
		#endregion IEquatable<ExpressionBuilder> members
		#region Hashcode
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Seeded with the type's hash, with each present part XORed in; reading Entity may
			// trigger its lookup.
			int hashCode	= typeof(ExpressionBuilder).GetHashCode();

			if (BaseExpression != null)
			{
				hashCode	^= BaseExpression.GetHashCode();
			}

			if (Entity != null)
			{
				hashCode	^= Entity.GetHashCode();
			}

			if (Member != null)
			{
				hashCode	^= Member.GetHashCode();
			}

			if (QueryType != null)
			{
				hashCode	^= QueryType.GetHashCode();
			}

			return hashCode;
		}
		#endregion HashCode

        #region Dispose
        /// <summary>
        /// Disposes the managed and optionally unmanaged objects.
        /// </summary>
        /// <param name="includeManaged">if set to <c>true</c> to include managed objects.</param>
        protected override void Dispose(bool includeManaged)
        {
			if (IsDisposed)
			{
				if (_session != null)
				{
					_session.Dispose();
				}

				// Check if _clone is disposed, since after ExpressionBuilder.Dispose() is called, the _clone won't be referenced.
				if (_clone != null)
				{
					_clone.Dispose();
				}
			}
            // The base sets IsDisposed, after which the Entity getter throws.
            base.Dispose(includeManaged);
        }
        #endregion

		internal void WriteViewXml(XmlWriter writer)
		{
			// No View element is written when there are no views.
			if (View.Count == 0)
			{
				return;
			}

			writer.WriteStartElement("View", "http://www.welrero.nl/schemas/expression/2007");

			for (int i = 0; i < View.Count; i++)
			{
				writer.WriteStartElement("ViewExpression", "http://www.welrero.nl/schemas/expression/2007");
				// The ordinal written is the list position, so reading back sorts the views into
				// the same order.
				writer.WriteAttributeString("Ordinal", i.ToString(CultureInfo.InvariantCulture));

				ViewExpression viewExpression	= View[i];

				// MaxResults is always written, even when it equals the reading default of 1.
				writer.WriteAttributeString("MaxResults", viewExpression.MaxResults.ToString(CultureInfo.InvariantCulture));

				// A view without an expression still produces a ViewExpression element, just with
				// no child.
				if (viewExpression.Expression != null)
				{
					viewExpression.Expression.WriteXml(writer);
				}
				
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#region ToString
		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
		public override string ToString()
		{
			// Reads like constructor arguments, falling back to BusinessObject when there is no
			// query type, for example "typeof(Order), QueryLocations.Both, Transience.All)".
			return string.Format(CultureInfo.InvariantCulture, "typeof({0}), QueryLocations.{1}, Transience.{2})", (QueryType ?? typeof(BusinessObject)).Name, QueryLocation.ToString(), Transience.ToString());
		}
		#endregion ToString
	}
	#endregion ExpressionBuilder

}
