using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression types that support order expressions.
	/// </summary>
	public interface IOrderExpressionBase
	{
		/// <summary>
		/// Orders the results of a query based by the value returned by the specified criterion expression.
		/// </summary>
		/// <param name="orderBy">The left-hand expression.</param>
		OrderExpression OrderBy(CriterionExpression orderBy);

		/// <summary>
		/// Orders the results of a query based by the value returned by the specified function expression.
		/// </summary>
		/// <param name="orderBy">The left-hand expression.</param>
		OrderExpression OrderBy(FunctionExpression orderBy);

		/// <summary>
		/// Orders the results of a query based by the value returned by the specified criterion expression.
		/// </summary>
		/// <param name="orderBy">The left-hand expression.</param>
		/// <param name="direction">The direction to be applied to this expression.</param>
		OrderExpression OrderBy(CriterionExpression orderBy, OrderDirection direction);

		/// <summary>
		/// Orders the results of a query based by the value returned by the specified function expression.
		/// </summary>
		/// <param name="orderBy">The left-hand expression.</param>
		/// <param name="direction">The direction to be applied to this expression.</param>
		OrderExpression OrderBy(FunctionExpression orderBy, OrderDirection direction);
	}
}
