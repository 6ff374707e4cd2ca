namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Enumeration of operators supported by query expressions.
	/// </summary>
	public enum ExpressionOperators
	{
		/// <summary>
		/// The between operator.
		/// </summary>
		Between,
		
		/// <summary>
		/// The not between operator.
		/// </summary>
		NotBetween,
		
		/// <summary>
		/// The greater than operator.
		/// </summary>
		GreaterThan,
		
		/// <summary>
		/// The greater than or equal operator.
		/// </summary>
		GreaterThanOrEqual,
		
		/// <summary>
		/// The 'in' (set membership) operator.
		/// </summary>
		In,
		
		/// <summary>
		/// The identity operator.
		/// </summary>
		Is,
		
		/// <summary>
		/// The non-identity operator.
		/// </summary>
		IsNot,
		
		/// <summary>
		/// The non-null operator.
		/// </summary>
		IsNotNull,
		
		/// <summary>
		/// The null operator.
		/// </summary>
		IsNull,
		
		/// <summary>
		/// The less than operator.
		/// </summary>
		LessThan,
		
		/// <summary>
		/// The less than or equal operator.
		/// </summary>
		LessThanOrEqual,
		
		/// <summary>
		/// The like operator.
		/// </summary>
		Like,
		
		/// <summary>
		/// The not in (set non-membership) operator.
		/// </summary>
		NotIn,
		
		/// <summary>
		/// The not like operator.
		/// </summary>
		NotLike,
		
		/// <summary>
		/// The exists operator.
		/// </summary>
		Exists,
		
		/// <summary>
		/// The does not match operator.
		/// </summary>
		DoesNotMatch,
		
		/// <summary>
		/// The matches operator.
		/// </summary>
		Matches,
		
		/// <summary>
		/// The count function.
		/// </summary>
		Count,
		
		/// <summary>
		/// The extract function.
		/// </summary>
		Extract,
		
		/// <summary>
		/// The extract single value function.
		/// </summary>
		ExtractSingleValue,
		
		/// <summary>
		/// The truncate function.
		/// </summary>
		Truncate,
		
		/// <summary>
		/// The 'and' operator.
		/// </summary>
		And,
		
		/// <summary>
		/// The 'not' operator.
		/// </summary>
		Not,
		
		/// <summary>
		/// The 'or' operator.
		/// </summary>
		Or,
		
		/// <summary>
		/// The exclusive or operator.
		/// </summary>
		Xor,
		
		/// <summary>
		/// The order by operator.
		/// </summary>
		OrderBy,
	}
}
