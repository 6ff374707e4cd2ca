/*
 * Defines the common base for all query expressions: a tree whose nodes point to a BaseExpression
 * and share an ExpressionBuilder as their root. The base implementations are neutral defaults,
 * such as no value, always valid, equal to any non-null expression and no object key; subclasses
 * override them and call back. XML serialization enters through the explicit IXmlSerializable
 * members, which load the Query root, build or reuse a builder and dispatch to the protected
 * ReadXml and WriteXml overloads. GetExpression maps element names back to classes when reading,
 * and the schema comes from an embedded resource offered to the serializer through
 * GetSchemaProvider.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;


namespace Welrero.CommunicationCentre.Foundation.Query
{
	#region Expression
	/// <summary>
	/// Abstract class representing the base interface for expressions.
	/// </summary>
	[Serializable]
	[XmlSchemaProvider("GetSchemaProvider")]
	[TypeConverter(typeof(ExpressionConverter))]
	public abstract class Expression : ICloneable, IXmlSerializable, IEquatable<Expression>, IDisposable
	{
		#region Properties
		/// <summary>
		/// Gets or sets the base expression.
		/// </summary>
		/// <value>The base expression.</value>
		public abstract Expression BaseExpression
		{
			get;
			// Abstract so each kind decides where its base is stored; the setter is limited to the
			// assembly and subclasses, and CloneTo and ReadXml use it.
			protected internal set;
		}
		#endregion Properties

		#region Constructors
		/// <summary>
		/// Critical Framework internal protected constructor to allow direct inheritence without allowing public constructors.
		/// </summary>
		protected Expression()
		{ }
		#endregion
		#region Methods
		#region Clone
		/// <summary>
		/// Creates a new System.Object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public abstract object Clone();
		#endregion Clone

		#region Builder
		/// <summary>
		/// Gets the <see cref="ExpressionBuilder"/> associated with this <see cref="Expression"/> object.
		/// </summary>
		/// <value>
		/// The builder.
		/// </value>
		public virtual ExpressionBuilder Builder
		{
			get
			{
				// No builder at this level; ExpressionBuilder returns itself, and callers such as
				// Initialize, GetHashCode and IXmlSerializable.WriteXml check for null.
				return null;
			}
		}
		#endregion REgion

		#region Description
		/// <summary>
		/// Gets or sets the description of the Expression.
		/// </summary>
		public string Description
		{
			get;
			set;
		}
		#endregion

		#region Name
		/// <summary>
		/// Gets or sets the name of the Expression.
		/// </summary>
		public string Name
		{
			get;
			set;
		}
		#endregion
		#region BuildObjectKey
		/// <summary>
		/// Attempt to WriteXml an Objectkey from the available expression.  Some Expression WriteXmls cannot be converted (Like query expressions),
		/// for these, false will be returned.
		/// </summary>
		/// <param name="key">object key to fill</param>
		/// <returns>True if succesful</returns>
		public virtual bool BuildObjectKey(ObjectKey key)
		{
			// A null key throws even in this default; expressions that cannot form a key return
			// false and leave it untouched.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			return false;
		}
		#endregion
		#region CheckForConformity
		/// <summary>
		/// Checks the specified object for conformity with the expression.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="session">The session.</param>
		/// <returns>true if the object conforms to the expression, false if not.</returns>
		public virtual bool CheckForConformity(BusinessObject obj, Session session)
		{
			// Default for expressions that cannot be evaluated as a condition; subclasses that can
			// be evaluated this way override it.
			throw new InvalidExpressionException("Expression cannot be checked for conformity");
		}
		#endregion

		/// <summary>
		/// Gets a new Expression for the specified local name.
		/// </summary>
		/// <param name="localName">Name of the local.</param>
		/// <returns>The Expression instance.</returns>
		/// <exception cref="T:ArgumentException">If the local name isn't known, an ArgumentException is thrown.</exception>
		public static Expression GetExpression(string localName)
		{
			// Create the appropriate expression subclass based on the element name.
			switch (localName)
			{
				// Element names written by WriteXml map to classes here; several names share one
				// class, which then reads its operator and details from the element. An unknown
				// name throws ArgumentException with the name in the message.
				case "ConstantExpression":
					return new ConstantExpression();

				case "CriterionExpression":
					return new CriterionExpression();

				case "XPathFunctionExpression":
					return new FunctionExpression();

				case "BetweenRelationExpression":
					return new RelationExpression();

				case "CompareRelationExpression":
					return new RelationExpression();

				case "CountFunctionExpression":
					return new FunctionExpression();

				case "ExistsRelationExpression":
					return new RelationExpression();

				case "LogicalExpression":
					return new LogicalExpression();

				case "MatchRelationExpression":
					return new RelationExpression();

				case "OrderExpression":
					return new OrderExpression();

				case "TruncateFunctionExpression":
					return new FunctionExpression();

				default:
					throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Welrero.CommunicationCentre.Foundation.Properties.Resources.CSF_Query_CannotDetermineExpressionType, localName), "localName");
			}
		}

		/// <summary>
		/// <para>Gets the value that makes up the class member. </para>
		/// <para>This method is used by <see cref="GetValue" /> to retrieve the internal value. It is however possible to provide a higher level abstraction, by allowing you to override this member, you do not require clients to load a Query or otherwise the value might be accessed in a different way than was intended in the beginning. 
		/// However, performance is better if you generally override the <see cref="GetValue">GetValue</see> method instead, as that is the method the mapping engine uses to retrieve values.</para>
		/// </summary>
		/// <param name="value">The <see cref="Object" /> on which to retrieve the value.</param>
		/// <returns>The value that makes up the class member.</returns>
		public virtual object GetMemberValue(object value)
		{
			// Identity by default: the input comes back unchanged, which CriterionExpression
			// replaces with an actual member read.
			return value;
		}

		/// <summary>
		/// Gets the value of this expression.
		/// </summary>
		/// <param name="obj">The <see cref="BusinessObject">Business Object</see> on which the <see cref="Expression">Expression</see> is applied.</param>
		/// <param name="session">The <see cref="Session">Session</see> associated with the expression.</param>
		/// <returns>The <see cref="object">value</see> of the expression.</returns>
		public virtual object GetValue(BusinessObject obj, Session session)
		{
			// Throws rather than returning null, so an expression without a value is not mistaken
			// for one whose value is null.
			throw new InvalidExpressionException("Cannot retrieve value for Expression");
		}
		#region Initialize
		/// <summary>
		/// Initializes the Expression and IMappingEngine.
		/// </summary>
		public virtual void Initialize(Session session)
		{
			// The session goes into the builder first, then Initialize recurses down the base
			// chain so each level receives it.
			if (Builder != null)
			{
				Builder.Initialize(session);
			}

			if (BaseExpression != null)
			{
				BaseExpression.Initialize(session);
			}
		}
		#endregion //Initialize

		#region IsValueExpression
		/// <summary>
		/// Returns true if expression is a value expression, false is it's not.
		/// </summary>
		/// <returns>true if expression is a value expression, false is it's not.</returns>
		public virtual bool IsValueExpression()
		{
			return false;
		}
		#endregion //IsValueExpression
		#region CloneTo
		/// <summary>
		/// Clone this instance into the given Expression.
		/// </summary>
		/// <param name="clone">The Expression to clone into.</param>
		protected virtual void CloneTo(Expression clone)
		{
			// Copies the base chain deeply; an expression that is its own base would recurse
			// forever if its base were cloned, so the clone is made its own base instead.
			if (BaseExpression != null)
			{
				if (this == BaseExpression)
				{
					clone.BaseExpression = clone;
				}
				else
				{
					// Bases clone themselves through the virtual Clone, so a builder at the root
					// is copied by ExpressionBuilder.Clone.
					clone.BaseExpression = BaseExpression.Clone() as Expression;
				}
			}

			clone.Description	= Description;
			clone.Name			= Name;
		}
		#endregion
		#region GetSchema
		/// <summary>
		/// Returns the contents of the Expression Schema as an XML text block.
		/// </summary>
		/// <exception cref="System.Xml.Schema.XmlSchemaException">The Schema is not valid.</exception>
		/// <exception cref="System.Xml.XmlException">Cannot load contents of the Schema.</exception>
		/// <param name="schemaSet">The schema set to get the schema for.</param>
		/// <returns>
		/// An XML schema qualified name.
		/// </returns>
		public static XmlQualifiedName GetSchemaProvider(XmlSchemaSet schemaSet)
		{
			// Adds the embedded schema to the set and names the Expression type in the expression
			// namespace as this class's XML type.
			schemaSet.Add(Expression.GetSchema());

			return new XmlQualifiedName("Expression", "http://www.welrero.nl/schemas/expression/2007");
		}

		/// <summary>
		/// Gets the schema.
		/// </summary>
		/// <returns>An XML Schema.</returns>
		/// <exception cref="T:System.Xml.Schema.XmlSchemaException">The Schema is not valid.</exception>
		/// <exception cref="T:System.Xml.XmlException">Cannot load contents of the Schema.</exception>
		public static XmlSchema GetSchema()
		{
			// The schema text is a resource string; the reader is disposed once XmlSchema.Read has
			// parsed it.
			using (StringReader stringReader = new StringReader(Properties.Resources.ExpressionSchema))
			{
				return XmlSchema.Read(stringReader, (sender, args) =>
				{
					// Only errors that carry an exception are rethrown; warnings are ignored, so a
					// schema with warnings still loads.
					if (args.Severity == XmlSeverityType.Error)
					{
						if (args.Exception != null)
						{
							throw args.Exception;
						}
					}
				});
			}
		}
		#endregion

		#region IsValid
		/// <summary>
		/// Gets a value indicating whether the <see cref="Expression" /> represents a valid expression.
		/// </summary>
		/// <returns>True when the expression was interpreted to be valid, false when not.</returns>
		public bool IsValid()
		{
			// Passing null selects the fast path in overrides: they return false at the first
			// failure instead of collecting messages.
			return IsValid(null);
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="Expression" /> represents a valid expression.
		/// When this is not the case and validationFailures is not null the Expression generated the <see cref="T:System.Collections.ObjectModel.Collection">Collection</see> will contain descriptions of the validation errors.
		/// </summary>
		/// <returns>True when the expression was interpreted to be valid, false when not.</returns>
		/// <param name="validationFailures">Reference to list of validation errors.</param>
		public virtual bool IsValid(Collection<string> validationFailures)
		{
			// Nothing to check at this level; overrides call it first and then add their own
			// failures.
			return true;
		}
		#endregion IsValid

		#region IXmlSerializable Members
		#region ReadXml/WriteXml
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// The whole element is loaded into a document so it can be queried with XPath instead
			// of being read forward-only.
			XmlDocument doc = new XmlDocument();

			doc.Load(reader);

			XPathNavigator nav			= doc.CreateNavigator();
			XmlNamespaceManager nsm	= new XmlNamespaceManager(nav.NameTable);

			// Every ReadXml override uses the prefix e in its XPath, so it must be registered
			// before dispatching.
			nsm.AddNamespace("e", "http://www.welrero.nl/schemas/expression/2007");

			XPathNavigator queryNode = nav.SelectSingleNode("e:Query", nsm);
			// Without a Query root element nothing is read and the expression stays as
			// constructed.
			if (queryNode == null)
			{
				return;
			}

			// In case this is an Expression Builder, we need to read the Query namespace subnodes and write out used XML elements
			// otherwise, only reread this part
			ExpressionBuilder builder	= this as ExpressionBuilder;

			if (builder != null)
			{
				// A builder reads its own attributes and views straight from the Query element.
				builder.ReadXml(queryNode, nsm, builder);
			}
			else
			{
				// Any other expression gets a fresh builder, which reads the Query attributes and
				// views and is then passed to this expression's ReadXml as its root.
				builder = new ExpressionBuilder();

				builder.ReadXml(queryNode, nsm, builder);

				// The first element child in the expression namespace is taken as this expression,
				// which matches WriteXml writing the expression before the View element.
				XPathNavigator exprNode	= queryNode.SelectSingleNode("e:*", nsm);

				if (exprNode != null)
				{
					ReadXml(exprNode, nsm, builder);
				}
			}
		}

		/// <summary>
		/// Reads in the expression from the <paramref name="xpathNavigator"/> that is provided.
		/// </summary>
		/// <param name="xpathNavigator">The <see cref="XPathNavigator">XPathNavigator</see> to read the expression from.</param>
		/// <param name="namespaceManager">The <see cref="IXmlNamespaceResolver">IXmlNamespaceResolver</see> that contains the namespaces for resolving the XML file.</param>
		/// <param name="builder">The <see cref="ExpressionBuilder">Expression Builder</see> that is used to build the expression.</param>
		protected internal virtual void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
		{
			// Both attributes are optional; a missing one leaves the current value.
			XPathNavigator attribute	= xpathNavigator.SelectSingleNode("@Description");

			if (attribute != null)
			{
				Description	= attribute.Value;
			}

			attribute	= xpathNavigator.SelectSingleNode("@Name");

			if (attribute != null)
			{
				Name		= attribute.Value;
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Before writing out this expression's XML, write out the Builder
			if (Builder != null)
			{
				// The builder's WriteXml writes only attributes, so it has to run while the writer
				// is still on the Query element, before any child element starts.
				Builder.WriteXml(writer);
			}

			// A builder has no expression element of its own; its state is fully covered by the
			// attributes and the View.
			if (!(this is ExpressionBuilder))
			{
				WriteXml(writer);
			}

			if (Builder != null)
			{
				// Views are written last, after the expression element, so the expression stays
				// the first child that ReadXml picks up.
				Builder.WriteViewXml(writer);
			}
		}

		/// <summary>
		/// Writes expression as an XML node to an XmlWriter.
		/// </summary>
		protected internal virtual void WriteXml(XmlWriter writer)
		{
			// Routes to the two-argument overload without an element name, so subclasses that
			// override only that overload are still used.
			WriteXml(writer, null);
		}

		/// <summary>
		/// Writes expression as an XML node to an XmlWriter with optionally a new name.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to</param>
		/// <param name="elementName">Name of the XML node.</param>
		protected internal virtual void WriteXml(XmlWriter writer, string elementName)
		{
			// Empty strings are not written, so after a round trip they come back unset rather
			// than empty.
			if (!string.IsNullOrEmpty(Description))
			{
				writer.WriteAttributeString("Description", Description);
			}

			if (!string.IsNullOrEmpty(Name))
			{
				writer.WriteAttributeString("Name", Name);
			}
		}
		#endregion ReadXml/WriteXml

		#region IXmlSerializable.GetSchema (hide)
		XmlSchema IXmlSerializable.GetSchema()
		{
			return GetSchema();
		}

		/// <summary>
		/// Adds the XML Schema for this expression to the specified <see cref="XmlSchemaSet"/>.
		/// </summary>
		/// <param name="schemaSet">The schema set.</param>
		/// <exception cref="System.ArgumentNullException">schemaSet</exception>
		/// <exception cref="System.Xml.Schema.XmlSchemaException">The Schema is not valid.</exception>
		/// <exception cref="System.Xml.XmlException">Cannot load contents of the Schema.</exception>
		public static void GetSchema(XmlSchemaSet schemaSet)
		{
			schemaSet.Add(GetSchema());
		}
		#endregion #region IXmlSerializable.GetSchema (hide)

		#endregion IXmlSerializable Members

		#region Equals
		#region IEquatable<Expression> members
		/// <summary>
		/// Indicates whether this instance represents the specified Object. If <paramref name="obj"/> is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns false.
		/// </summary>
		/// <returns> <c>true</c>, if this instance perfectly represents the same value as the argument <paramref name="obj"/>; otherwise, <c>false</c>.</returns>
		/// <param name="obj">The object to compare with the current instance.</param>
		public override bool Equals(object obj)
		{
			// Non-Expression objects, including null, reach the typed overload as null and give
			// false.
			return Equals(obj as Expression);
		}

		/// <summary>
		/// Indicates whether the current instance represents the specified <see cref="Expression"/>. 
		/// If <paramref name="other"/> is of the same type as this instance, this method performs a memberwise comparison, otherwise it returns <c>false</c>.
		/// </summary>
		/// <returns><c>true</c>, if this instance perfectly represents the same value as the argument <paramref name="other"/>; otherwise, <c>false</c>.</returns>
		/// <param name="other">The expression to compare with the current instance.</param>
		public virtual bool Equals(Expression other)
		{
			// At this level any non-null expression counts as equal; subclasses compare their own
			// fields first and end with this call.
			if (other == null)
			{
				return false;
			}

			return true;
		}
		#endregion IEquatable<Expression> members
		#endregion Equals
        #region Hashcode
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed <see cref="Int32">integer</see> hash code.</returns>
		public override int GetHashCode()
		{
			if (Builder != null)
			{
				// Expressions sharing a builder share this hash, XORed with 1024 so it differs
				// from the builder's own hash; without a builder the reference-based hash from
				// object is used.
				return Builder.GetHashCode() ^ 1024;
			}

			return base.GetHashCode();
		}
		#endregion HashCode

		#region IDispose

		#region IDisposable Members
		/// <summary>
		/// This class implements <see cref="IDisposable"/>
		/// </summary>
		/// <remarks>This method will signal the Garbage Collector to not go through the finalizing queue to 
		/// increase performance this is absoltely <b>forbidden</b> in the finalizer because this method
		/// can also be triggered by the framework itself!</remarks>
		public void Dispose()
		{
			// Callers dispose with includeManaged true; the IsDisposed flag makes repeated calls
			// harmless.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Indicates whether this expression has been disposed.
		/// </summary>
		/// <value>Returns <c>true</c> if it has been diposed already; otherwise, <c>false</c>.</value>
		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// Disposes the managed and unmanaged objects.
		/// </summary>
		/// <param name="includeManaged">if set to <c>true</c> to include managed objects.</param>
		protected virtual void Dispose(bool includeManaged)
		{
			// Only sets the flag; subclasses release their resources and then call this.
			if (!IsDisposed)
			{
				IsDisposed = true;
			}
		}
		#endregion IDisposable Members
		#endregion IDipose
		#region ToString
		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
		public override string ToString()
		{
			// Default text is the runtime type name; subclasses override it with a readable form.
			return GetType().Name;
		}
		#endregion ToString
		#endregion Methods
	}
	#endregion Expression
}
