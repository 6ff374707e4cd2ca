namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression types that support member criterion.
	/// </summary>
	public interface ICriterionExpressionBase
	{
		/// <summary>
		/// Gets the <see cref="CriterionExpression"/> identified by the supplied attribute name.
		/// </summary>
		CriterionExpression this[string attributeName] { get; }
	}
}
