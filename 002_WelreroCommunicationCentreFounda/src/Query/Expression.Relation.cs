/*
 * Represents a binary relation between two expressions (range, comparison, null check, pattern
 * match or existence) and evaluates it against a business object by computing both sides and
 * handing the two values to the operator. The operator drives everything else: which right-hand
 * side IsValid demands, which of four XML element shapes WriteXml and ReadXml use, and how
 * ToString renders the relation. Between and NotBetween keep their bounds in one constant on the
 * right-hand side, an IComparable[3] of lower bound, upper bound and inclusive flag. Validating an
 * exists or match relation also copies query type and session from the left builder to the right
 * one. The class also starts And, Or, Xor, Not and OrderBy compositions with itself as the left
 * operand.
 */
namespace Welrero.CommunicationCentre.Foundation.Query {
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(ElementName="Query", Namespace="http://www.welrero.nl/schemas/expression/2007")]
	public class RelationExpression : CompoundExpression, System.IEquatable<RelationExpression>, ILogicalExpressionBase, IOrderExpressionBase {
		internal RelationExpression() {
		}
		
		/// <summary>
		/// The left side is always required; the right side may be null only for IsNull and
		/// IsNotNull, which compare a value against nothing.
		/// </summary>
		internal RelationExpression(Welrero.CommunicationCentre.Foundation.Query.Expression leftHandSide, Welrero.CommunicationCentre.Foundation.Query.Expression rightHandSide, Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator op) : 
				base(leftHandSide, rightHandSide, op) {
			if ((leftHandSide == null)) {
				throw new System.ArgumentNullException("leftHandSide");
			}
			if ((((op.Operator != ExpressionOperators.IsNotNull) 
						&& (op.Operator != ExpressionOperators.IsNull)) 
						&& (rightHandSide == null))) {
				throw new System.ArgumentNullException("rightHandSide");
			}
			if ((op == null)) {
				throw new System.ArgumentNullException("op");
			}
		}
		
		/// <summary>
		/// Fills the key's value from an Is relation of the form member == constant (either order),
		/// so a lookup by key can be used; any other operator yields false without touching the
		/// key.
		/// </summary>
		public override bool BuildObjectKey(Welrero.CommunicationCentre.Foundation.Persistence.ObjectKey key) {
			if ((Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.Is)) {
				return false;
			}
			// A constant on the right wins; the left constant is used only when the right side is
			// not a constant.
			object keyValue = null;
			if ((RightHandSide is ConstantExpression)) {
				keyValue = ((ConstantExpression)(RightHandSide)).Value;
			}
			else if ((LeftHandSide is ConstantExpression)) {
				keyValue = ((ConstantExpression)(LeftHandSide)).Value;
			}
			if ((keyValue == null)) {
				return false;
			}
			// When neither side is a criterion, no value is assigned and the result rests on the
			// key's own validation alone.
			if (((LeftHandSide is CriterionExpression) 
						|| (RightHandSide is CriterionExpression))) {
				string keyMember = null;
				if ((LeftHandSide is CriterionExpression)) {
					// A member counts only when the criterion's base expression is the builder
					// itself. The right side is examined only when the left side is not a
					// criterion at all.
					if (object.Equals(LeftHandSide.Builder, ((CriterionExpression)(LeftHandSide)).BaseExpression)) {
						keyMember = ((CriterionExpression)(LeftHandSide)).MemberName;
					}
				}
				else if (object.Equals(RightHandSide.Builder, ((CriterionExpression)(RightHandSide)).BaseExpression)) {
					keyMember = ((CriterionExpression)(RightHandSide)).MemberName;
				}
				if (string.IsNullOrEmpty(keyMember)) {
					return false;
				}
				// The member must match the key member's alias or name, ignoring case; for example
				// a criterion on "id" matches a key member named "Id".
				if ((!keyMember.Equals(key.KeyMember.Alias, System.StringComparison.OrdinalIgnoreCase) 
							&& !keyMember.Equals(key.KeyMember.Name, System.StringComparison.OrdinalIgnoreCase))) {
					return false;
				}
				key.KeyValue = keyValue;
			}
			return key.Validate(false);
		}
		
		/// <summary>
		/// Computes the left value from the object, then a right value chosen by operator, and lets
		/// the operator compare the pair.
		/// </summary>
		public override bool CheckForConformity(Welrero.CommunicationCentre.Foundation.BusinessObject obj, Session session) {
			object leftHandSideValue = LeftHandSide.GetValue(obj, session);
			object rightHandSideValue = RightHandSide;
			// For Exists the right value stays the right-hand expression itself rather than a
			// computed value; its builder is only given the caller's session if it has none.
			if ((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Exists)) {
				if ((RightHandSide.Builder.Session == null)) {
					RightHandSide.Builder.Session = session;
				}
			}
			else if (((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNotNull) 
						|| (Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNull))) {
				// Null checks have no right operand, so null is passed in its place.
				rightHandSideValue = null;
			}
			else {
				rightHandSideValue = RightHandSide.GetValue(obj, session);
			}
			return CheckValuesForConformity(leftHandSideValue, rightHandSideValue);
		}
		
		private bool CheckValuesForConformity(object leftHandSideValue, object rightHandSideValue) {
			if (IsObjectComparison()) {
				throw new System.NotImplementedException();
			}
			// The operator performs the actual comparison of the two computed values.
			return Operator.CheckForConformity(leftHandSideValue, rightHandSideValue);
		}
		
		private bool IsObjectComparison() {
			if ((!(LeftHandSide is ObjectExpression) || (LeftHandSide is CriterionExpression))) {
				return false;
			}
			return ((RightHandSide is ObjectExpression) 
						|| (RightHandSide is ConstantExpression));
		}
		
		/// <summary>
		/// Returns the conformity result as a boxed bool, so a relation can be used wherever a
		/// value is expected.
		/// </summary>
		public override object GetValue(Welrero.CommunicationCentre.Foundation.BusinessObject obj, Session session) {
			return CheckForConformity(obj, session);
		}
		
		/// <summary>
		/// CloneTo copies the inherited operands and operator into the fresh instance.
		/// </summary>
		public override object Clone() {
			RelationExpression clone = new RelationExpression();
			CloneTo(clone);
			return clone;
		}
		
		/// <summary>
		/// With a null collection, the first problem returns false immediately; with a collection,
		/// every problem is appended and the result is whether the collection is empty at the end,
		/// so entries already in it also make this return false.
		/// </summary>
		public override bool IsValid(System.Collections.ObjectModel.Collection<string> validationFailures) {
			if ((!base.IsValid(validationFailures) 
						&& (validationFailures == null))) {
				return false;
			}
			if ((LeftHandSide == null)) {
				if ((validationFailures == null)) {
					return false;
				}
				validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "LeftHandSide"));
			}
			else if ((!LeftHandSide.IsValid(validationFailures) 
						&& (validationFailures == null))) {
				return false;
			}
			// Relies on the declaration order of ExpressionOperators: Between and NotBetween are
			// the only operators at or below NotBetween. Their right side must be a constant
			// holding an IComparable[3], for example {1, 10, true} for an inclusive range from 1
			// to 10.
			if ((Operator.Operator <= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotBetween)) {
				string inclusiveValidation = string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "Inclusive");
				string lowerBoundValidation = string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "LowerBound");
				string upperBoundValidation = string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "UpperBound");
				// A missing, non-constant or wrongly shaped right side reports all three parts at
				// once.
				if ((RightHandSide == null)) {
					if ((validationFailures == null)) {
						return false;
					}
					validationFailures.Add(inclusiveValidation);
					validationFailures.Add(lowerBoundValidation);
					validationFailures.Add(upperBoundValidation);
				}
				else {
					ConstantExpression constantExpression = (RightHandSide as ConstantExpression);
					if ((constantExpression == null)) {
						if ((validationFailures == null)) {
							return false;
						}
						validationFailures.Add(inclusiveValidation);
						validationFailures.Add(lowerBoundValidation);
						validationFailures.Add(upperBoundValidation);
					}
					else {
						System.IComparable[] parameters = (constantExpression.Value as System.IComparable[]);
						if (((parameters == null) 
									|| (parameters.Length != 3))) {
							if ((validationFailures == null)) {
								return false;
							}
							validationFailures.Add(inclusiveValidation);
							validationFailures.Add(lowerBoundValidation);
							validationFailures.Add(upperBoundValidation);
						}
						else {
							// With the right shape, each slot is reported on its own: index 0
							// lower bound, index 1 upper bound, index 2 inclusive flag.
							if ((parameters[0] == null)) {
								if ((validationFailures == null)) {
									return false;
								}
								validationFailures.Add(lowerBoundValidation);
							}
							if ((parameters[1] == null)) {
								if ((validationFailures == null)) {
									return false;
								}
								validationFailures.Add(upperBoundValidation);
							}
							// The inclusive slot must hold a boolean, not merely a non-null value.
							if (!(parameters[2] is bool)) {
								if ((validationFailures == null)) {
									return false;
								}
								validationFailures.Add(inclusiveValidation);
							}
						}
					}
				}
			}
			else if (((Operator.Operator >= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThan) 
						&& ((Operator.Operator <= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.LessThan) 
						&& ((Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNull) 
						&& (Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNotNull))))) {
				// Comparison operators lie between GreaterThan and LessThan in declaration order;
				// the null checks fall inside that range but are excluded, since they need no
				// right side.
				if ((RightHandSide == null)) {
					if ((validationFailures == null)) {
						return false;
					}
					validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "RightHandSide"));
				}
				else if ((!RightHandSide.IsValid(validationFailures) 
							&& (validationFailures == null))) {
					return false;
				}
			}
			else if (((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Exists) 
						|| ((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches) 
						|| (Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch)))) {
				// A function on the left is allowed only for Extract and ExtractSingleValue;
				// otherwise the left side must be a criterion or a constant.
				if ((LeftHandSide != null)) {
					FunctionExpression leftHandSideFunction = (LeftHandSide as FunctionExpression);
					if ((leftHandSideFunction != null)) {
						if (((leftHandSideFunction.Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Extract) 
									&& (leftHandSideFunction.Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.ExtractSingleValue))) {
							if ((validationFailures == null)) {
								return false;
							}
							validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Unsupported, GetType().Name, "LeftHandSide", leftHandSideFunction.Operator.Operator));
						}
					}
					else {
						CriterionExpression leftHandSideCriterion = (LeftHandSide as CriterionExpression);
						// Validation here has a side effect: when both builders exist, the right
						// builder's query type and session are aligned with the left side so the
						// nested expression evaluates in the right context.
						if (((leftHandSideCriterion != null) 
									&& ((RightHandSide != null) 
									&& ((RightHandSide.Builder != null) 
									&& (LeftHandSide.Builder != null))))) {
							// For Exists over a linked member, the subquery must target the linked
							// member's declaring type; an existing query type is kept only when it
							// is assignable to that type, otherwise it is replaced.
							if (((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Exists) 
										&& ((leftHandSideCriterion.Member != null) 
										&& (leftHandSideCriterion.Member.LinkedMember != null)))) {
								System.Type queryType = RightHandSide.Builder.QueryType;
								System.Type linkedMemberDeclaringType = leftHandSideCriterion.Member.LinkedMember.DeclaringType;
								if (((queryType == null) 
											|| !linkedMemberDeclaringType.IsAssignableFrom(queryType))) {
									RightHandSide.Builder.QueryType = linkedMemberDeclaringType;
								}
								RightHandSide.Builder.Session = LeftHandSide.Builder.Session;
							}
							else {
								// Otherwise the right builder adopts the left builder's query type
								// under the same assignability rule.
								System.Type queryType = RightHandSide.Builder.QueryType;
								System.Type leftQueryType = LeftHandSide.Builder.QueryType;
								if (((queryType == null) 
											|| !leftQueryType.IsAssignableFrom(queryType))) {
									RightHandSide.Builder.QueryType = leftQueryType;
								}
								RightHandSide.Builder.Session = LeftHandSide.Builder.Session;
							}
						}
						if (((leftHandSideCriterion == null) 
									&& !(LeftHandSide is ConstantExpression))) {
							if ((validationFailures == null)) {
								return false;
							}
							validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Unsupported, GetType().Name, "LeftHandSide", LeftHandSide.GetType().Name));
						}
					}
				}
				if ((RightHandSide == null)) {
					if ((validationFailures == null)) {
						return false;
					}
					// For match operators the right side is reported as the missing "Pattern", the
					// name used in XML.
					if (((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches) 
								|| (Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch))) {
						validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "Pattern"));
					}
					else {
						validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "RightHandSide"));
					}
				}
				else if ((!RightHandSide.IsValid(validationFailures) 
							&& (validationFailures == null))) {
					return false;
				}
				if ((RightHandSide != null)) {
					if (((Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches) 
								|| (Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch))) {
						// The pattern must be a constant because WriteXml stores it as attribute
						// text.
						if ((!(RightHandSide is ConstantExpression))) {
							if ((validationFailures == null)) {
								return false;
							}
							validationFailures.Add(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.Unsupported, GetType().Name, "Pattern", RightHandSide.GetType().Name));
						}
					}
				}
			}
			return ((validationFailures == null) 
						|| (validationFailures.Count == 0));
		}
		
		/// <summary>
		/// Writes one of four element shapes chosen by operator. The base attributes and Operator
		/// are written straight after the start element, because XmlWriter accepts attributes only
		/// before child content.
		/// </summary>
		protected internal override void WriteXml(System.Xml.XmlWriter writer) {
			switch (Operator.Operator) {
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Between:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotBetween:
					writer.WriteStartElement("BetweenRelationExpression");
					base.WriteXml(writer);
					writer.WriteAttributeString("Operator", Operator.Operator.ToString());
					// Assumes the right side has the validated IComparable[3] shape; the bounds
					// become child elements and the flag an attribute.
					System.IComparable[] parameters = (RightHandSide as ConstantExpression).Value as System.IComparable[];
					// Casting object to bool unboxes the stored flag before it is written as
					// "true" or "false".
					writer.WriteAttributeString("Inclusive", (((bool)(parameters[2])) ? "true" : "false"));
					writer.WriteStartElement("LeftHandSide");
					LeftHandSide.WriteXml(writer);
					writer.WriteEndElement();
					// Bounds are written as elements named LowerBound and UpperBound, which
					// ReadBound looks for.
					new ConstantExpression(parameters[0], null).WriteXml(writer, "LowerBound");
					new ConstantExpression(parameters[1], null).WriteXml(writer, "UpperBound");
					writer.WriteEndElement();
					break;
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThan:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThanOrEqual:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.In:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Is:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNot:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNotNull:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNull:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.LessThan:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.LessThanOrEqual:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Like:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotIn:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotLike:
					writer.WriteStartElement("CompareRelationExpression");
					base.WriteXml(writer);
					writer.WriteAttributeString("Operator", Operator.Operator.ToString());
					writer.WriteStartElement("LeftHandSide");
					LeftHandSide.WriteXml(writer);
					writer.WriteEndElement();
					// Null checks write no RightHandSide element even if a right-hand expression
					// is set.
					if (((RightHandSide != null) 
								&& ((Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNull) 
								&& (Operator.Operator != Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNotNull)))) {
						writer.WriteStartElement("RightHandSide");
						RightHandSide.WriteXml(writer);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					break;
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches:
					writer.WriteStartElement("MatchRelationExpression");
					base.WriteXml(writer);
					writer.WriteAttributeString("Operator", Operator.Operator.ToString());
					// The pattern is stored as the constant's text via ToString, and the right
					// side gets no element of its own.
					writer.WriteAttributeString("Pattern", (RightHandSide as ConstantExpression).Value.ToString());
					writer.WriteStartElement("LeftHandSide");
					LeftHandSide.WriteXml(writer);
					writer.WriteEndElement();
					writer.WriteEndElement();
					break;
				// Exists writes no Operator attribute; ReadXml sets the operator itself.
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Exists:
					writer.WriteStartElement("ExistsRelationExpression");
					base.WriteXml(writer);
					writer.WriteStartElement("LeftHandSide");
					LeftHandSide.WriteXml(writer);
					writer.WriteEndElement();
					writer.WriteStartElement("RightHandSide");
					// The subquery's builder is written inside RightHandSide ahead of the
					// expression so the query context can be restored on reading.
					RightHandSide.Builder.WriteXml(writer);
					RightHandSide.WriteXml(writer);
					writer.WriteEndElement();
					writer.WriteEndElement();
					break;
			}
		}
		
		/// <summary>
		/// Dispatches on the element name written by WriteXml. The fourth argument given to the
		/// inherited reader differs: null for between and match, whose right side is rebuilt here
		/// from bounds or the Pattern attribute; the shared builder for compare; and a new builder
		/// for exists.
		/// </summary>
		protected internal override void ReadXml(System.Xml.XPath.XPathNavigator xpathNavigator, System.Xml.IXmlNamespaceResolver namespaceManager, Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder builder) {
			const string betweenRelationExpressionNodeName = "BetweenRelationExpression";
			const string compareRelationExpressionNodeName = "CompareRelationExpression";
			const string matchRelationExpressionNodeName = "MatchRelationExpression";
			const string existsRelationExpressionNodeName = "ExistsRelationExpression";
			switch (xpathNavigator.LocalName) {
				case betweenRelationExpressionNodeName:
					this.ReadXml(xpathNavigator, namespaceManager, builder, null);
					// The Operator attribute must have been read and be Between or NotBetween;
					// anything else raises XmlException.
					if (((this.Operator != null) 
								&& (this.Operator.Operator <= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotBetween))) {
						System.IComparable[] parameters = new System.IComparable[3];
						parameters[0] = RelationExpression.ReadBound(xpathNavigator, namespaceManager, builder, "LowerBound");
						parameters[1] = RelationExpression.ReadBound(xpathNavigator, namespaceManager, builder, "UpperBound");
						// Inclusive defaults to true when the attribute is absent.
						System.Xml.XPath.XPathNavigator inclusiveAttribute = xpathNavigator.SelectSingleNode("@Inclusive");
						if ((inclusiveAttribute != null)) {
							parameters[2] = inclusiveAttribute.ValueAsBoolean;
						}
						else {
							parameters[2] = true;
						}
						this.RightHandSide = new ConstantExpression(parameters, builder);
						break;
					}
					throw new System.Xml.XmlException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, betweenRelationExpressionNodeName, "Operator"));
				case compareRelationExpressionNodeName:
					this.ReadXml(xpathNavigator, namespaceManager, builder, builder);
					// Accepts the operators WriteXml writes as a compare relation, GreaterThan to
					// NotLike in declaration order, including the null checks.
					if (((this.Operator != null) 
								&& ((this.Operator.Operator >= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThan) 
								&& (this.Operator.Operator <= Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotLike)))) {
						return;
					}
					throw new System.Xml.XmlException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, compareRelationExpressionNodeName, "Operator"));
				case matchRelationExpressionNodeName:
					this.ReadXml(xpathNavigator, namespaceManager, builder, null);
					if (((this.Operator != null) 
								&& ((this.Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches) 
								|| (this.Operator.Operator == Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch)))) {
						// The pattern is looked for on the element first, then on a direct child
						// element.
						System.Xml.XPath.XPathNavigator patternAttribute = (xpathNavigator.SelectSingleNode("@Pattern") 
									?? xpathNavigator.SelectSingleNode("*/@Pattern"));
						if (((patternAttribute != null) 
									&& !string.IsNullOrEmpty(patternAttribute.Value))) {
							this.RightHandSide = new ConstantExpression(patternAttribute.Value, builder);
							break;
						}
						// A missing or empty pattern leaves the right side as read, without an
						// exception.
						return;
					}
					throw new System.Xml.XmlException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, matchRelationExpressionNodeName, "Operator"));
				case existsRelationExpressionNodeName:
					this.ReadXml(xpathNavigator, namespaceManager, builder, new Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder());
					// Set explicitly because no Operator attribute is written for exists.
					this.Operator = Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.Exists;
					break;
				// Elements with other names are ignored, leaving this instance unchanged.
				default:
					break;
			}
		}
		
		/// <summary>
		/// Reads one bound element, looked for directly below the navigator or one level deeper.
		/// The "e" prefix must be mapped in namespaceManager. An absent bound yields null, which
		/// IsValid later reports, and a value that is not IComparable throws InvalidCastException
		/// naming the bound.
		/// </summary>
		private static System.IComparable ReadBound(System.Xml.XPath.XPathNavigator xpathNavigator, System.Xml.IXmlNamespaceResolver namespaceManager, Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder builder, string boundName) {
			System.Xml.XPath.XPathNavigator expressionNavigator = (xpathNavigator.SelectSingleNode(("e:" + boundName), namespaceManager) 
						?? xpathNavigator.SelectSingleNode(("*/e:" + boundName), namespaceManager));
			if ((expressionNavigator == null)) {
				return null;
			}
			ConstantExpression constantExpression = new ConstantExpression();
			constantExpression.ReadXml(expressionNavigator, namespaceManager, builder);
			System.IComparable value = (constantExpression.Value as System.IComparable);
			if ((value == null)) {
				throw new System.InvalidCastException(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.CannotCastValue, boundName, typeof(System.IComparable).FullName));
			}
			return value;
		}
		
		/// <summary>
		/// Equality is entirely the base class's; the overloads below only narrow the argument type
		/// so every Equals path agrees.
		/// </summary>
		public bool Equals(RelationExpression other) {
			return base.Equals(other);
		}
		
		public override bool Equals(Welrero.CommunicationCentre.Foundation.Query.Expression other) {
			return Equals(other as RelationExpression);
		}
		
		public override bool Equals(CompoundExpression other) {
			return Equals(other as RelationExpression);
		}
		
		public override bool Equals(object obj) {
			return Equals(obj as RelationExpression);
		}
		
		/// <summary>
		/// Matches the base equality, keeping hashing consistent with Equals.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Builds a logical expression with this relation as the left operand; a null right operand
		/// is rejected.
		/// </summary>
		public LogicalExpression And(Expression rightHandSide) {
			if ((rightHandSide == null)) {
				throw new System.ArgumentNullException("rightHandSide");
			}
			return new LogicalExpression(this, rightHandSide, Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.And);
		}
		
		/// <summary>
		/// Not has no right operand, so null is passed.
		/// </summary>
		public LogicalExpression Not() {
			return new LogicalExpression(this, null, Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.Not);
		}
		
		public LogicalExpression Or(Expression rightHandSide) {
			if ((rightHandSide == null)) {
				throw new System.ArgumentNullException("rightHandSide");
			}
			return new LogicalExpression(this, rightHandSide, Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.Or);
		}
		
		public LogicalExpression Xor(Expression rightHandSide) {
			if ((rightHandSide == null)) {
				throw new System.ArgumentNullException("rightHandSide");
			}
			return new LogicalExpression(this, rightHandSide, Welrero.CommunicationCentre.Foundation.Query.ExpressionOperator.Xor);
		}
		
		/// <summary>
		/// Ordering defaults to ascending.
		/// </summary>
		public OrderExpression OrderBy(CriterionExpression orderBy) {
			return OrderBy(orderBy, OrderDirection.Ascending);
		}
		
		public OrderExpression OrderBy(FunctionExpression orderBy) {
			return OrderBy(orderBy, OrderDirection.Ascending);
		}
		
		public OrderExpression OrderBy(CriterionExpression orderBy, OrderDirection direction) {
			if ((orderBy == null)) {
				throw new System.ArgumentNullException("orderBy");
			}
			return new OrderExpression(this, orderBy, direction);
		}
		
		public OrderExpression OrderBy(FunctionExpression orderBy, OrderDirection direction) {
			if ((orderBy == null)) {
				throw new System.ArgumentNullException("orderBy");
			}
			return new OrderExpression(this, orderBy, direction);
		}
		
		/// <summary>
		/// Renders builder-style text. Between shows only the two bounds, not the inclusive flag,
		/// and null checks show no argument. Malformed between parameters and unlisted operators
		/// fall back to the base text.
		/// </summary>
		public override string ToString() {
			switch (Operator.Operator) {
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Between:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotBetween:
					System.IComparable[] parameters = ((RightHandSide as ConstantExpression).Value as System.IComparable[]);
					if ((parameters != null 
								&& (parameters.Length == 3))) {
						return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new ExpressionBuilder({0}.{1}({2},{3})", LeftHandSide, Operator.Operator, parameters[0], parameters[1]);
					}
					break;
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThan:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.GreaterThanOrEqual:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.In:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Is:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNot:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.LessThan:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.LessThanOrEqual:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Like:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotIn:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.NotLike:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Exists:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.DoesNotMatch:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.Matches:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new ExpressionBuilder({0}.{1}({2})", LeftHandSide, Operator.Operator, RightHandSide);
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNotNull:
				case Welrero.CommunicationCentre.Foundation.Query.ExpressionOperators.IsNull:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new ExpressionBuilder({0}.{1}()", LeftHandSide, Operator.Operator);
			}
			return base.ToString();
		}
	}
}
