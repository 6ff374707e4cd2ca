using System;
using System.Collections;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression classes that support relation expressions.
	/// </summary>
	public interface IRelationExpressionBase
	{
		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is between the two supplied values, inclusively.
		/// </summary>
		RelationExpression Between(IComparable lowerBound, IComparable upperBound);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression lies between the two supplied values, 
		/// using the specified <paramref name="inclusive">inclusivity</paramref>.
		/// </summary>
		/// <param name="lowerBound">The lower bound.</param>
		/// <param name="upperBound">The upper bound.</param>
		/// <param name="inclusive">Whether the bounds are inclusive.</param>
		RelationExpression Between(IComparable lowerBound, IComparable upperBound, bool inclusive);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression does not match the supplied pattern.
		/// </summary>
		/// <param name="pattern">The pattern.</param>
		RelationExpression DoesNotMatch(string pattern);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression exists in the result of the supplied collection query.
		/// </summary>
		/// <param name="collectionElementQuery">The collection element query.</param>
		RelationExpression Exists(Expression collectionElementQuery);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is greater than the supplied value.
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression GreaterThan(IComparable value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is greater than or equal to the supplied value.
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression GreaterThanOrEqual(IComparable value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is contained within the supplied collection of values.
		/// </summary>
		/// <param name="values">The values.</param>
		RelationExpression In(IEnumerable values);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression identifies the same instance as the supplied value.
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression Is(object value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression identifies a different instance to the supplied value.
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression IsNot(object value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if this expression does not evaluae to a <code>null</code>.
		/// </summary>
		RelationExpression IsNotNull();

		/// <summary>
		/// Expression that evaluates to <code>true</code> if this expression evaluates to <code>null</code>.
		/// </summary>
		/// <returns>The expression that encapsulates the result of applying this operation the the current expression.</returns>
		RelationExpression IsNull();

		/// <summary>
		/// Expression that evaluates to <code>true</code> if this expression's value is less than the supplied value
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression LessThan(IComparable value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if this expression's value is less than or equal to the supplied value
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression LessThanOrEqual(IComparable value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression matches the supplied value.
		/// </summary>
		/// <param name="value">The value.</param>
		RelationExpression Like(IComparable value);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is matches the supplied regular expression pattern.
		/// </summary>
		/// <param name="pattern">The pattern.</param>
		RelationExpression Matches(string pattern);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression is not between the two supplied values, inclusively.
		/// </summary>
		/// <param name="lowerBound">The lower bound.</param>
		/// <param name="upperBound">The upper bound.</param>
		RelationExpression NotBetween(IComparable lowerBound, IComparable upperBound);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression does not lie between the two supplied values, 
		/// using the specified <paramref name="inclusive">inclusivity</paramref>.
		/// </summary>
		/// <param name="lowerBound">The lower bound.</param>
		/// <param name="upperBound">The upper bound.</param>
		/// <param name="inclusive">Whether the bounds are inclusive.</param>
		RelationExpression NotBetween(IComparable lowerBound, IComparable upperBound, bool inclusive);

		/// <summary>
		/// Expression that evaluates to <code>true</code> if the result of this expression does not exist in the supplied collection of values.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <returns>The expression that encapsulates the result of applying this operation the the current expression.</returns>
		RelationExpression NotIn(IEnumerable values);
	}
}
