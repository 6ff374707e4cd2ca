/*
 * Builds one sort step on top of another query expression, forming a chain in which each step
 * holds the expression it sorts and the criterion or function it sorts by. New steps come from the
 * OrderBy methods, which wrap the current step, or from the internal constructors. The
 * parameterless constructor serves Clone and ReadXml, which fill the fields afterwards. The step
 * owns both child expressions: Clone copies them deeply, Dispose releases them, and WriteXml and
 * ReadXml save and rebuild them inside BaseExpression and OrderByExpression wrapper elements. The
 * step's Builder always comes from its base expression, so equality and hashing depend on that
 * expression too.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	[Serializable]
	[XmlRoot( ElementName = "Query", Namespace = "http://www.welrero.nl/schemas/expression/2007" )]
	public class OrderExpression : Expression, IEquatable<OrderExpression>, IOrderExpressionBase
	{
		/// <summary>
		/// The expression being sorted, which may itself be an earlier OrderExpression; Builder,
		/// conformity checks and validation all pass through it.
		/// </summary>
		Expression _baseExpression;
		OrderDirection _direction;
		ExpressionOperator _operator;
		Expression _orderByExpression;

		/// <summary>
		/// Leaves every field unset, so callers such as Clone and ReadXml must fill BaseExpression
		/// and OrderByExpression before the step is used.
		/// </summary>
		internal OrderExpression()
		{
		}

		/// <summary>
		/// Both overloads accept only a criterion or a function as the sort key, and both fix
		/// Operator to OrderBy; its private setter means only code in this class can change it
		/// later.
		/// </summary>
		internal OrderExpression( Expression baseExpression, CriterionExpression orderByExpression, OrderDirection direction )
			: this()
		{
			if( baseExpression == null )
				throw new ArgumentNullException( "baseExpression" );
			if( orderByExpression == null )
				throw new ArgumentNullException( "orderByExpression" );

			this.BaseExpression = baseExpression;
			this.Operator = ExpressionOperator.OrderBy;
			this.OrderByExpression = orderByExpression;
			this.Direction = direction;
		}

		internal OrderExpression( Expression baseExpression, FunctionExpression orderByExpression, OrderDirection direction )
		{
			if( baseExpression == null )
				throw new ArgumentNullException( "baseExpression" );
			if( orderByExpression == null )
				throw new ArgumentNullException( "orderByExpression" );

			this.BaseExpression = baseExpression;
			this.Operator = ExpressionOperator.OrderBy;
			this.OrderByExpression = orderByExpression;
			this.Direction = direction;
		}

		public override Expression BaseExpression
		{
			get
			{
				// Access after Dispose throws, and because Builder reads this property, reading
				// Builder on a disposed step throws as well.
				if( this.IsDisposed )
					throw new InvalidOperationException( string.Format( System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Disposed_GetProperty, "BaseExpression", this.GetType().Name ) );
				return _baseExpression;
			}
			protected internal set
			{
				_baseExpression = value;
			}
		}

		public override ExpressionBuilder Builder
		{
			get
			{
				// The step keeps no builder of its own: it returns null without a base expression
				// and otherwise whatever its base expression reports.
				if( this.BaseExpression != null )
					return this.BaseExpression.Builder;
				else
					return null;
			}
		}

		public OrderDirection Direction
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value;
			}
		}

		public ExpressionOperator Operator
		{
			get
			{
				return _operator;
			}
			private set
			{
				_operator = value;
			}
		}

		public Expression OrderByExpression
		{
			get
			{
				if( this.IsDisposed )
					throw new InvalidOperationException( string.Format( System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Disposed_GetProperty, "OrderByExpression", this.GetType().Name ) );
				return _orderByExpression;
			}
			private set
			{
				_orderByExpression = value;
			}
		}

		public override object Clone()
		{
			OrderExpression clone = new OrderExpression();
			if( this.BaseExpression != null )
				clone.BaseExpression = this.BaseExpression.Clone() as Expression;
			clone.Direction = this.Direction;
			clone.Operator = this.Operator;
			if( this.OrderByExpression != null )
				clone.OrderByExpression = this.OrderByExpression.Clone() as Expression;

			// The clone's Builder is the one reported by its cloned base expression, so copying
			// these three settings makes the clone run with the same location, session and
			// transience as the original.
			clone.Builder.QueryLocation = this.Builder.QueryLocation;
			clone.Builder.Session = this.Builder.Session;
			clone.Builder.Transience = this.Builder.Transience;

			return clone;
		}

		public override bool IsValid( Collection<string> validationFailures )
		{
			// When validationFailures is null the method returns false at the first problem;
			// otherwise it keeps going so that every failure is recorded in the collection.
			if( !base.IsValid( validationFailures ) )
			{
				if( validationFailures == null )
					return false;
			}

			if( this.BaseExpression == null )
			{
				if( validationFailures == null )
					return false;
				validationFailures.Add( string.Format( CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, this.GetType().Name, "BaseExpression" ) );
			}
			else
			{
				if( !this.BaseExpression.IsValid( validationFailures ) )
				{
					if( validationFailures == null )
						return false;
				}
			}

			if( this.OrderByExpression == null )
			{
				if( validationFailures == null )
					return false;
				validationFailures.Add( string.Format( CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, this.GetType().Name, "OrderByExpression" ) );
			}
			else
			{
				if( !this.OrderByExpression.IsValid( validationFailures ) )
				{
					if( validationFailures == null )
						return false;
				}
			}
			// With a collection, the result is true only when it is empty afterwards, so entries
			// already present before the call also make it return false.
			return validationFailures == null || validationFailures.Count == 0;
		}

		protected internal override void WriteXml( XmlWriter writer )
		{
			// Writes an OrderExpression element with each child wrapped in an element named after
			// its property, which is the shape ReadXml queries for.
			writer.WriteStartElement( "OrderExpression" );
			base.WriteXml( writer );
			// XmlWriter accepts this attribute only while the start tag is still open, so the base
			// call must write no child content before it.
			writer.WriteAttributeString( "Direction", this.Direction.ToString() );
			writer.WriteStartElement( "BaseExpression" );
			this.BaseExpression.WriteXml( writer );
			writer.WriteEndElement();
			writer.WriteStartElement( "OrderByExpression" );
			this.OrderByExpression.WriteXml( writer );
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		protected internal override void ReadXml( XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder )
		{
			base.ReadXml( xpathNavigator, namespaceManager, builder );
			// Operator is not read from the XML; every loaded step becomes an OrderBy step.
			this.Operator = ExpressionOperator.OrderBy;
			XPathNavigator node = xpathNavigator.SelectSingleNode( "@Direction" );
			if( node != null )
			{
				// Enum.Parse matches the enum name case-sensitively and throws ArgumentException
				// for an unknown value; a missing attribute leaves Direction at its default.
				this.Direction = (OrderDirection)Enum.Parse( typeof( OrderDirection ), node.Value );
			}
			// Takes the first element inside the wrapper, resolving the e prefix through
			// namespaceManager, and lets the expression obtained for its local name read itself
			// with the same builder.
			XPathNavigator baseNode = xpathNavigator.SelectSingleNode( "e:BaseExpression/e:*", namespaceManager );
			if( baseNode != null )
			{
				Expression contained = Expression.GetExpression( baseNode.LocalName );
				contained.ReadXml( baseNode, namespaceManager, builder );
				this.BaseExpression = contained;
			}
			XPathNavigator orderByNode = xpathNavigator.SelectSingleNode( "e:OrderByExpression/e:*", namespaceManager );
			if( orderByNode != null )
			{
				Expression contained = Expression.GetExpression( orderByNode.LocalName );
				contained.ReadXml( orderByNode, namespaceManager, builder );
				this.OrderByExpression = contained;
			}
		}

		public override bool CheckForConformity( BusinessObject obj, Session session )
		{
			// Sorting does not change which objects match, so conformity is decided entirely by
			// the base expression.
			return this.BaseExpression.CheckForConformity( obj, session );
		}
		#region IEquatable<OrderExpression> Members

		public bool Equals( OrderExpression other )
		{
			if( other == null )
				return false;
			if( !object.Equals( this.Direction, other.Direction ) )
				return false;
			if( !object.Equals( this.Operator, other.Operator ) )
				return false;
			// Comparing base expressions recurses down the chain, so two steps are equal only when
			// their whole sort chains match.
			if( !object.Equals( this.BaseExpression, other.BaseExpression ) )
				return false;
			if( !object.Equals( this.Builder, other.Builder ) )
				return false;
			if( !object.Equals( this.OrderByExpression, other.OrderByExpression ) )
				return false;
			return base.Equals( other );
		}

		#endregion

		public override bool Equals( Expression other )
		{
			return this.Equals( other as OrderExpression );
		}

		public override bool Equals( object obj )
		{
			return this.Equals( obj as OrderExpression );
		}

		public override int GetHashCode()
		{
			// XOR combining ignores order; values that Equals treats as equal hash the same as
			// long as each child's hash follows its own Equals.
			int hashcode = typeof( OrderExpression ).GetHashCode() ^ this.Direction.GetHashCode();
			if( this.BaseExpression != null )
				hashcode ^= this.BaseExpression.GetHashCode();
			if( this.Builder != null )
				hashcode ^= this.Builder.GetHashCode();
			if( this.Operator != null )
				hashcode ^= this.Operator.GetHashCode();
			if( this.OrderByExpression != null )
				hashcode ^= this.OrderByExpression.GetHashCode();
			return hashcode;
		}

		protected override void Dispose( bool includeManaged )
		{
			// Children are released only when managed resources are being disposed and the step is
			// not yet disposed; nulling the fields keeps a second call from reaching them.
			if( !this.IsDisposed & includeManaged )
			{
				if( _baseExpression != null )
				{
					_baseExpression.Dispose();
					_baseExpression = null;
				}

				if( _orderByExpression != null )
				{
					_orderByExpression.Dispose();
					_orderByExpression = null;
				}
			}
			base.Dispose( includeManaged );
		}

		/// <summary>
		/// Creates a new OrderExpression using the provided OrderByCriterionExpression, and targeting the current OrderExpression.
		/// </summary>
		/// <param name="orderBy">The OrderByCriterionExpression to base the new OrderExpression on.</param>
		/// <returns>
		/// The new OrderExpression.
		/// </returns>
		public OrderExpression OrderBy( CriterionExpression orderBy )
		{
			// Ascending is the default direction for both single-argument overloads.
			return OrderBy( orderBy, OrderDirection.Ascending );
		}

		/// <summary>
		/// Creates a new OrderExpression using the provided OrderByCriterionExpression, and targeting the current OrderExpression.
		/// </summary>
		/// <param name="orderBy">The OrderByCriterionExpression to base the new OrderExpression on.</param>
		/// <returns>
		/// The new OrderExpression.
		/// </returns>
		public OrderExpression OrderBy( FunctionExpression orderBy )
		{
			return OrderBy( orderBy, OrderDirection.Ascending );
		}
		/// <summary>
		/// Creates a new OrderExpression using the provided OrderByCriterionExpression, and targeting the current OrderExpression.
		/// </summary>
		/// <param name="orderBy">The OrderByCriterionExpression to base the new OrderExpression on.</param>
		/// <param name="direction">Indicates what direction
		/// </param>
		/// <returns>
		/// The new OrderExpression.
		/// </returns>
		public OrderExpression OrderBy( CriterionExpression orderBy, OrderDirection direction )
		{
			if( orderBy == null )
				throw new ArgumentNullException( "orderBy" );

			// The current step becomes the base of the new one, so a.OrderBy(x).OrderBy(y) yields
			// a step for y wrapping a step for x wrapping a, and this step itself is left
			// unchanged.
			return new OrderExpression( this, orderBy, direction );
		}

		/// <summary>
		/// Creates a new OrderExpression using the provided OrderByCriterionExpression, and targeting the current OrderExpression.
		/// </summary>
		/// <param name="orderBy">The OrderByCriterionExpression to base the new OrderExpression on.</param>
		/// <param name="direction">Indicates what direction
		/// </param>
		/// <returns>
		/// The new OrderExpression.
		/// </returns>
		public OrderExpression OrderBy( FunctionExpression orderBy, OrderDirection direction )
		{
			if( orderBy == null )
				throw new ArgumentNullException( "orderBy" );

			return new OrderExpression( this, orderBy, direction );
		}

		/// <summary>
		/// Returns a string representation of an order expression.
		/// </summary>
		/// <returns>
		/// A string representation of the expression.
		/// </returns>
		public override string ToString()
		{
			// Lists the base expression, the operator's name, the sort key and the direction,
			// which is prefixed with the enum type name.
			return string.Format( CultureInfo.InvariantCulture, "{0}.{1}({2}, {3})", this.BaseExpression, this.Operator.Operator, this.OrderByExpression, "OrderDirection." + this.Direction.ToString() );
		}

	}
}
