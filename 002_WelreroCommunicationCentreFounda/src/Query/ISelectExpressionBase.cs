namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression types that support select expressions.
	/// </summary>
	public interface ISelectExpressionBase
	{
		/// <summary>
		/// Selects a sub-set of the child nodes within the context of an outer expression for those elements that satisfy the inner expression.
		/// </summary>
		/// <param name="collectionElementQuery">The inner expression.</param>
		/// <example>
		/// <code>
		/// // Select meanings that are English or go by the acryonym "Eng"
		/// q.Where? Meanings.Select(w=&gt;w.Language &#61;= Language.English OrElse w.Language &#61;= "Eng");
		/// </code>
		/// </example>
		SelectExpression SelectWhere(Expression collectionElementQuery);
	}
}
