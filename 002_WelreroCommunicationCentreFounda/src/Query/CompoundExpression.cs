using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
  /// <summary>
  /// A subclass of <see cref="Expression"/> that represents an expression
  /// that combines two operands to produce a result.
  /// Operators can be combined to for new expressions.
  /// Example operators:<br/>
  /// <code>Equals, NotEquals, AssignTo, LessThanOrEquals, GreaterThanOrEquals, And, Or</code>
  /// </summary>
  /// <remarks>
  /// <para>All intances of supported operators are availble as members of <see cref="ExpressionOperators"/>.</para>
  /// <para>
  /// Supported operators:<br/> 
  /// <code>Assign, Equals, NotEquals, LessThan(Equals), GreaterThan(Equals), And, Or, Not, Like</code>
  /// </para>
  /// </remarks>
  [Serializable]
  public abstract class CompoundExpression : Expression, IEquatable<CompoundExpression>
  {
    private Expression _leftHandSide;
    private Expression _rightHandSide;
    private ExpressionOperator _operator;

    /// <summary>
    /// Initializes a new instance of the CompoundExpression class
    /// </summary>
    protected CompoundExpression()
        : base()
    { }

    /// <summary>
    /// Initializes a new instance of the CompoundExpression class
    /// </summary>
    /// <param name="leftHandSide">The left hand side of the expresion</param>
    /// <param name="rightHandSide">The right hand side of the expression</param>
    /// <param name="op">The operator to apply</param>
    protected CompoundExpression(Expression leftHandSide, Expression rightHandSide, ExpressionOperator op)
        : this()
    {
      _leftHandSide = leftHandSide;
      _rightHandSide = rightHandSide;
      _operator = op;
    }

    /// <summary>
    /// Gets the left hand side expression
    /// </summary>
    public Expression LeftHandSide
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        if (this.IsDisposed)
          throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Disposed_GetProperty, "LeftHandSide", GetType().Name));

        return _leftHandSide;
      }
      [System.Diagnostics.DebuggerStepThrough]
      protected set { _leftHandSide = value; }
    }

    /// <summary>
    /// Gets the right hand side expression
    /// </summary>
    public Expression RightHandSide
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        if (this.IsDisposed)
          throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Disposed_GetProperty, "RightHandSide", GetType().Name));

        return _rightHandSide;
      }
      [System.Diagnostics.DebuggerStepThrough]
      protected set { _rightHandSide = value; }
    }

    /// <summary>
    /// Gets the operator to apply
    /// </summary>
    public ExpressionOperator Operator
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _operator; }
      [System.Diagnostics.DebuggerStepThrough]
      protected set { _operator = value; }
    }

    /// <summary>
    /// Gets the base type.
    /// </summary>
    public override Expression BaseExpression
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return null; }
      [System.Diagnostics.DebuggerStepThrough]
      protected internal set { }
    }

    /// <summary>
    /// Gets the builder for this instance.
    /// </summary>
    /// <remarks>
    /// This method checks the left hand builder (and depending on the type the right hand builder) for null, and if the builder is not null it returns this one as the builder for this expression.
    /// </remarks>
    public override ExpressionBuilder Builder
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        if (LeftHandSide != null && LeftHandSide.Builder != null)
          return LeftHandSide.Builder;
        if (RightHandSide != null && RightHandSide.Builder != null)
          return RightHandSide.Builder;

        return null;
      }
    }

    /// <summary>
    /// Clones this instance to the specified clone.
    /// </summary>
    /// <param name="clone">The clone.</param>
    protected override void CloneTo(Expression clone)
    {
      base.CloneTo(clone);

      if (!(clone is CompoundExpression))
        throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Resources.InvalidType, clone.GetType().Name, GetType().Name), "clone");

      var value = (CompoundExpression)clone;

      if (LeftHandSide != null)
      {
        if (ReferenceEquals(this, LeftHandSide))
          value.LeftHandSide = value;
        else if (ReferenceEquals(LeftHandSide, Builder))
          value.LeftHandSide = value.Builder;
        else if (ReferenceEquals(LeftHandSide, BaseExpression))
          value.LeftHandSide = value.BaseExpression;
        else
          value.LeftHandSide = LeftHandSide.Clone() as Expression;
      }

      value.Operator = Operator;

      if (RightHandSide != null)
      {
        if (ReferenceEquals(this, RightHandSide))
          value.RightHandSide = value;
        else if (ReferenceEquals(RightHandSide, Builder))
          value.RightHandSide = value.Builder;
        else if (ReferenceEquals(RightHandSide, BaseExpression))
          value.RightHandSide = value.BaseExpression;
        else
          value.RightHandSide = RightHandSide.Clone() as Expression;
      }
    }

    /// <summary>
    /// Initializes this expression against the specified session.
    /// </summary>
    /// <param name="session">The session.</param>
    public override void Initialize(Session session)
    {
      if (LeftHandSide != null)
        LeftHandSide.Initialize(session);
      if (RightHandSide != null)
        RightHandSide.Initialize(session);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The other object to compare to this intance.</param>
    /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
    public virtual bool Equals(CompoundExpression other)
    {
      if (other == null)
        return false;

      if (!Equals(Operator, other.Operator))
        return false;
      if (!Equals(Builder, other.Builder))
        return false;
      if (!Equals(LeftHandSide, other.LeftHandSide))
        return false;
      if (!Equals(RightHandSide, other.RightHandSide))
        return false;

      return base.Equals(other);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The other object to compare to this intance.</param>
    /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
    public override bool Equals(Expression other)
    {
      return Equals(other as CompoundExpression);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object. </param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as CompoundExpression);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and 
    /// data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
      int value = typeof(CompoundExpression).GetHashCode();

      if (Builder != null)
        value = value ^ Builder.GetHashCode();

      // Compound Expression
      if (LeftHandSide != null)
        value = value ^ LeftHandSide.GetHashCode();

      if (Operator != null)
        value = value ^ Operator.GetHashCode();

      if (RightHandSide != null)
      {
        if (RightHandSide.Builder != null && RightHandSide.Builder.QueryType == null)
        {
          if (Operator != null && Operator.Operator == ExpressionOperators.Exists)
          {
            if (LeftHandSide is ObjectExpression leftHand)
            {
              RightHandSide.Builder.QueryType = leftHand.Member.LinkedMember.DeclaringType;
            }
          }
          else if (LeftHandSide != null && LeftHandSide.Builder != null)
          {
            RightHandSide.Builder.QueryType = LeftHandSide.Builder.QueryType;
          }
        }

        value = value ^ RightHandSide.GetHashCode();
      }

      return value;
    }

    /// <summary>
    /// Releases the unmanaged resources and optionally disposes of the managed resources.
    /// </summary>
    /// <param name="includeManaged"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool includeManaged)
    {
      if (!IsDisposed && includeManaged)
      {
        if (_leftHandSide != null)
        {
          _leftHandSide.Dispose();
          _leftHandSide = null;
        }

        if (_rightHandSide != null)
        {
          _rightHandSide.Dispose();
          _rightHandSide = null;
        }
      }

      base.Dispose(includeManaged);
    }

    /// <summary>
    /// Reads the XML.
    /// </summary>
    /// <param name="xpathNavigator">The xpath navigator.</param>
    /// <param name="namespaceManager">The namespace manager.</param>
    /// <param name="builder">The builder.</param>
    protected internal override void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
    {
      ReadXml(xpathNavigator, namespaceManager, builder, builder);
    }

    /// <summary>
    /// Reads the XML.
    /// </summary>
    /// <param name="xpathNavigator">The xpath navigator.</param>
    /// <param name="namespaceManager">The namespace manager.</param>
    /// <param name="leftHandBuilder">The left hand builder.</param>
    /// <param name="rightHandBuilder">The right hand builder.</param>
    protected internal void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder leftHandBuilder, ExpressionBuilder rightHandBuilder)
    {
      base.ReadXml(xpathNavigator, namespaceManager, leftHandBuilder);

      var node = xpathNavigator.SelectSingleNode("@Operator") ?? xpathNavigator.SelectSingleNode("*/@Operator");

      if (node != null && !string.IsNullOrEmpty(node.Value))
        ReadOperator(node.Value);

      if (leftHandBuilder != null)
        LeftHandSide = ReadSide(xpathNavigator, namespaceManager, leftHandBuilder, "LeftHandSide");

      if (rightHandBuilder != null)
        RightHandSide = ReadSide(xpathNavigator, namespaceManager, rightHandBuilder, "RightHandSide");
    }

    private void ReadOperator(string value)
    {
      switch (value)
      {
        case "And": Operator = ExpressionOperator.And; break;
        case "Between": Operator = ExpressionOperator.Between; break;
        case "DoesNotMatch": Operator = ExpressionOperator.DoesNotMatch; break;
        case "GreaterThan": Operator = ExpressionOperator.GreaterThan; break;
        case "GreaterThanOrEqual": Operator = ExpressionOperator.GreaterThanOrEqual; break;
        case "In": Operator = ExpressionOperator.In; break;
        case "Is": Operator = ExpressionOperator.Is; break;
        case "IsNot": Operator = ExpressionOperator.IsNot; break;
        case "IsNotNull": Operator = ExpressionOperator.IsNotNull; break;
        case "IsNull": Operator = ExpressionOperator.IsNull; break;
        case "LessThan": Operator = ExpressionOperator.LessThan; break;
        case "LessThanOrEqual": Operator = ExpressionOperator.LessThanOrEqual; break;
        case "Like": Operator = ExpressionOperator.Like; break;
        case "Matches": Operator = ExpressionOperator.Matches; break;
        case "NotBetween": Operator = ExpressionOperator.NotBetween; break;
        case "Not": Operator = ExpressionOperator.Not; break;
        case "NotIn": Operator = ExpressionOperator.NotIn; break;
        case "Or": Operator = ExpressionOperator.Or; break;
        case "OrderBy": Operator = ExpressionOperator.OrderBy; break;
        case "Xor": Operator = ExpressionOperator.Xor; break;
        default:
          throw new XmlException(String.Format(CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, "CompareRelationExpression", "Operator"));
      }
    }

    private static Expression ReadSide(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder, string sideName)
    {
      var node = xpathNavigator.SelectSingleNode("e:" + sideName, namespaceManager);
      if (node == null)
        return null;

      builder.ReadXml(node, namespaceManager, builder);

      node = node.SelectSingleNode("e:*", namespaceManager);

      if (node == null)
        return null;

      var expr = Expression.GetExpression(node.LocalName);

      expr.ReadXml(node, namespaceManager, builder);

      return expr;
    }
  }
}
