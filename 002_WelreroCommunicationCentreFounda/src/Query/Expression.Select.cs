/*
 * Selects from a collection the first business object that satisfies a nested condition: the base
 * expression yields the collection when evaluated against an object, and the element expression is
 * checked against each item in turn. Validation requires the base to be a criterion over an
 * enumerable member, and for linked members it sets the element builder's query type and session
 * to the linked type, so IsValid configures the element expression as well as checking it. The
 * entity is resolved lazily and cached. XML round-trips write and read the element builder ahead
 * of the element so that the element can be rebuilt on it.
 */
using System.Linq;

namespace Welrero.CommunicationCentre.Foundation.Query {
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(ElementName="Query", Namespace="http://www.welrero.nl/schemas/expression/2007")]
	public class SelectExpression : ObjectExpression, System.IEquatable<SelectExpression> {
		/// <summary>
		/// Cached entity; it is not serialized, so after deserialization it is resolved again on
		/// first access.
		/// </summary>
		[System.NonSerialized]
		private Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity _entity;
		internal SelectExpression() {
		}
		
		/// <summary>
		/// The base must produce a value, the collection to select from.
		/// </summary>
		internal SelectExpression(Welrero.CommunicationCentre.Foundation.Query.Expression baseExpression, Welrero.CommunicationCentre.Foundation.Query.Expression selectExpression) {
			if ((baseExpression == null)) {
				throw new System.ArgumentNullException("baseExpression");
			}
			if ((selectExpression == null)) {
				throw new System.ArgumentNullException("selectExpression");
			}
			if ((baseExpression.IsValueExpression() == false)) {
				throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.CSF_Query_BaseExpressionNotValueExpression, "Select"), "baseExpression");
			}
			this.BaseExpression = baseExpression;
			this.ElementExpression = selectExpression;
		}
		
		public Welrero.CommunicationCentre.Foundation.Query.Expression ElementExpression {
			get;
			private set;
		}
		/// <summary>
		/// Resolves the element builder's query type through the mapping schema and caches it. If
		/// the base entity's type is not assignable from it, the base entity is used instead. When
		/// either entity is missing, null is returned and nothing is kept.
		/// </summary>
		public override Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity Entity {
			get {
				if ((this.IsDisposed == true)) {
					throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Disposed_GetProperty, "Entity", this.GetType().Name));
				}
				if ((this._entity == null)) {
					if (((this.ElementExpression != null) 
								&& (this.ElementExpression.Builder.QueryType != null))) {
						this._entity = Welrero.CommunicationCentre.Foundation.Persistence.Schema.MappingSchema.Current.EntitySchema.FindEntity(this.ElementExpression.Builder.QueryType);
					}
					Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity objectMapEntity = base.Entity;
					if (((this._entity == null) 
								|| (objectMapEntity == null))) {
						this._entity = null;
						return null;
					}
					// A narrower element entity is kept only when it derives from the base
					// entity's type.
					if ((objectMapEntity.EntityType.IsAssignableFrom(this._entity.EntityType) == false)) {
						this._entity = objectMapEntity;
					}
				}
				return this._entity;
			}
		}
		
		public override object Clone() {
			SelectExpression clone = new SelectExpression();
			this.CloneTo(clone);
			// The element expression is deep-copied; CloneTo handles the inherited state.
			clone.ElementExpression = (this.ElementExpression.Clone() as Welrero.CommunicationCentre.Foundation.Query.Expression);
			return clone;
		}
		
		/// <summary>
		/// Returns null when the base yields null, throws when the base value is not enumerable,
		/// skips items that are not business objects, and returns the first item that conforms or
		/// null. Evaluation stops at the first match.
		/// </summary>
		public override object GetValue(Welrero.CommunicationCentre.Foundation.BusinessObject obj, Session session) {
			object baseResult = this.BaseExpression.GetValue(obj, session);
			if ((baseResult == null)) {
				return null;
			}
			System.Collections.IEnumerable enumerable = (baseResult as System.Collections.IEnumerable);
			if ((baseResult is System.Collections.IEnumerable == false)) {
				throw new Welrero.CommunicationCentre.Foundation.Query.InvalidExpressionException(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.CSF_Query_InvalidBaseValue, "Select", typeof(System.Collections.Generic.IEnumerable<Welrero.CommunicationCentre.Foundation.BusinessObject>).FullName, baseResult.GetType().FullName));
			}
			return enumerable.OfType<Welrero.CommunicationCentre.Foundation.BusinessObject>().FirstOrDefault(((System.Func<Welrero.CommunicationCentre.Foundation.BusinessObject, bool>)(bo => ElementExpression.CheckForConformity(bo, session))));
		}
		
		public override bool IsValid(System.Collections.ObjectModel.Collection<string> validationFailures) {
			bool isValid = base.IsValid(validationFailures);
			if ((!isValid 
						&& (validationFailures == null))) {
				return isValid;
			}
			isValid &= BaseExpression.IsValid(validationFailures);
			if ((!isValid 
						&& (validationFailures == null))) {
				return isValid;
			}
			// Only a criterion base is supported, and its member type must be enumerable.
			CriterionExpression criterionExpression = (BaseExpression as CriterionExpression);
			if ((criterionExpression == null)) {
				isValid = false;
				if ((validationFailures == null)) {
					return false;
				}
				validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Unsupported, GetType().Name, "BaseExpression", BaseExpression.GetType().Name));
			}
			else {
				Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member criterionMemberExpression = criterionExpression.Member;
				System.Type criterionReferenceType = Welrero.CommunicationCentre.Core.EntityCore.Extensions.TypeHelper.GetMemberType(criterionMemberExpression.MemberInfo);
				if ((typeof(System.Collections.IEnumerable).IsAssignableFrom(criterionReferenceType) == false)) {
					isValid = false;
					if ((validationFailures == null)) {
						return false;
					}
					validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.CSF_Query_InvalidBaseValue, "Select", typeof(System.Collections.Generic.IEnumerable<Welrero.CommunicationCentre.Foundation.BusinessObject>).FullName, criterionReferenceType.FullName));
				}
				// For a linked member, the element builder is pointed at the linked member's
				// declaring type and shares the base builder's session.
				if ((criterionMemberExpression.LinkedMember != null)) {
					this.ElementExpression.Builder.QueryType = criterionMemberExpression.LinkedMember.DeclaringType;
					this.ElementExpression.Builder.Session = this.BaseExpression.Builder.Session;
				}
			}
			// With a collection, validation continues into the element even after earlier failures
			// so every message is gathered.
			isValid &= ElementExpression.IsValid(validationFailures);
			return isValid;
		}
		
		public override void Initialize(Session session) {
			if ((this.BaseExpression != null)) {
				this.BaseExpression.Initialize(session);
			}
			if ((this.ElementExpression != null)) {
				this.ElementExpression.Initialize(session);
			}
		}
		
		/// <summary>
		/// The base is written only when it is not the builder itself; when it is omitted, ReadXml
		/// leaves the base as the inherited reader set it.
		/// </summary>
		protected internal override void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteStartElement("SelectExpression");
			base.WriteXml(writer);
			if ((this.BaseExpression is ExpressionBuilder) == false) {
				writer.WriteStartElement("BaseExpression");
				this.BaseExpression.WriteXml(writer);
				writer.WriteEndElement();
			}
			if ((this.ElementExpression != null)) {
				writer.WriteStartElement("ElementExpression");
				// The element's own builder is written first inside ElementExpression.
				this.ElementExpression.Builder.WriteXml(writer);
				this.ElementExpression.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Reads the optional base with the shared builder, then reads the element on a separate
		/// builder restored from the ElementExpression node.
		/// </summary>
		protected internal override void ReadXml(System.Xml.XPath.XPathNavigator xpathNavigator, System.Xml.IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder) {
			base.ReadXml(xpathNavigator, namespaceManager, builder);
			// Takes the first child of BaseExpression; its element name selects the expression
			// type to create.
			System.Xml.XPath.XPathNavigator baseNavigator = xpathNavigator.SelectSingleNode("e:BaseExpression/e:*", namespaceManager);
			if ((baseNavigator != null)) {
				Welrero.CommunicationCentre.Foundation.Query.Expression baseExpression = Welrero.CommunicationCentre.Foundation.Query.Expression.GetExpression(baseNavigator.LocalName);
				baseExpression.ReadXml(baseNavigator, namespaceManager, builder);
				this.BaseExpression = baseExpression;
			}
			System.Xml.XPath.XPathNavigator elementExpressionNavigator = xpathNavigator.SelectSingleNode("e:ElementExpression", namespaceManager);
			// The element builder reads itself from the ElementExpression node and is then passed
			// to the element, so the element is rebuilt on that builder.
			ExpressionBuilder elementBuilder = new ExpressionBuilder();
			elementBuilder.ReadXml(elementExpressionNavigator, namespaceManager, elementBuilder);
			System.Xml.XPath.XPathNavigator expressionNavigator = elementExpressionNavigator.SelectSingleNode("e:*", namespaceManager);
			if ((expressionNavigator != null)) {
				Welrero.CommunicationCentre.Foundation.Query.Expression element = Welrero.CommunicationCentre.Foundation.Query.Expression.GetExpression(expressionNavigator.LocalName);
				element.ReadXml(expressionNavigator, namespaceManager, elementBuilder);
				this.ElementExpression = element;
			}
		}
		
		/// <summary>
		/// Two selections are equal when their element expressions are equal and the base
		/// comparison agrees.
		/// </summary>
		public override bool Equals(object obj) {
			return this.Equals((obj as SelectExpression));
		}
		
		public bool Equals(SelectExpression other) {
			if ((other == null)) {
				return false;
			}
			if ((object.Equals(this.ElementExpression, other.ElementExpression) == false)) {
				return false;
			}
			return base.Equals((Welrero.CommunicationCentre.Foundation.Query.Expression)(other));
		}
		
		public override bool Equals(Welrero.CommunicationCentre.Foundation.Query.Expression other) {
			return this.Equals((other as SelectExpression));
		}
		
		/// <summary>
		/// The element's hash is XORed in only when present, matching Equals.
		/// </summary>
		public override int GetHashCode() {
			int hash = base.GetHashCode();
			if ((this.ElementExpression != null)) {
				hash = (hash ^ this.ElementExpression.GetHashCode());
			}
			return hash;
		}
		
		/// <summary>
		/// Renders as builder-style text calling SelectWhere with the element expression.
		/// </summary>
		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new ExpressionBuilder({0}.SelectWhere({1})", this.BaseExpression, this.ElementExpression);
		}
	}
}
