using System;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression types that support logical expressions.
	/// </summary>
	public interface ILogicalExpressionBase
	{
		/// <summary>
		/// Performs a logical AND with the two expressions.
		/// </summary>
		/// <param name="rightHandSide">The expression to be logically ANDed with this expression.</param>
		/// <example>
		/// <code>
		/// // Get words that begin with 'a' or 'A'
		/// PersistableObjectReader reader = new PersistableObjectReader('Word', store);
		/// reader.Query.Where(Parameter.Attribute("Word")).Like("a*").And(Parameter.Attribute("Word").Like("A*"));
		/// </code>
		/// </example>
		/// <returns>A logical expression encompassing this expression and the specified right-hand side expression.</returns>
		LogicalExpression And(Expression rightHandSide);

		/// <summary>
		/// Negates the subject.
		/// </summary>
		LogicalExpression Not();

		/// <summary>
		/// Performs a logical OR with the two expressions.
		/// </summary>
		/// <param name="rightHandSide">The expression to be logically ORed with this expression.</param>
		/// <example>
		/// <code>
		/// // Get the English translations
		/// PersistableObjectReader reader = new PersistableObjectReader('MeaningOf', store);
		/// reader.Query.Where(Parameter.Attribute("Language")).Is("English").Or(Parameter.Attribute("Language").Like("Ingl*"));
		/// </code>
		/// </example>
		/// <returns>A logical expression encompassing this expression and the specified right-hand side expression.</returns>
		LogicalExpression Or(Expression rightHandSide);

		/// <summary>
		/// Performs a logical exclusove OR with the two expressions.
		/// </summary>
		/// <param name="rightHandSide">The expression to be logically XORed with this expression.</param>
		/// <example>
		/// <code>
		/// // Get words that contain 'word'
		/// PersistableObjectReader reader = new PersistableObjectReader('Word', store);
		/// reader.Query.Where(Parameter.Attribute("Word")).Like("*word*").Xor(Parameter.Attribute("Word").Like("word*"));
		/// </code>
		/// </example>
		/// <returns>A logical expression encompassing this expression and the specified right-hand side expression.</returns>
		LogicalExpression Xor(Expression rightHandSide);
	}
}
