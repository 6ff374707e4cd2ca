using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Contract for expression types that support functions.
	/// </summary>
	public interface IFunctionExpressionBase
	{
		/// <summary>
		/// Gets an expression for the count function.
		/// </summary>
		FunctionExpression Count();

		/// <summary>
		/// Extracts the fragment of an XML instance referenced by the specified XPath expression.
		/// </summary>
		/// <param name="xpath">The XPath of the XML node to be extracted.</param>
		/// <param name="prefixesAndNamespaces">Optional sequence of prefixes and namespace URIs corresponding to the namespaces referenced by the xpath.</param>
		/// <returns>The matched XML fragment as a string or, if no match is found, <code>null</code>.</returns>
		FunctionExpression Extract(string xpath, params string[] prefixesAndNamespaces);

		/// <summary>
		/// Extracts the fragment of an XML instance referenced by the specified XPath expression.
		/// </summary>
		/// <param name="xpath">The XPath of the XML node to be extracted.</param>
		/// <param name="prefixesAndNamespaces">Optional sequence of prefixes and namespace URIs corresponding to the namespaces referenced by the xpath.</param>
		/// <returns>The matched XML fragment as a string or, if no match is found, <code>null</code>.</returns>
		FunctionExpression Extract(XPathExpression xpath, params string[] prefixesAndNamespaces);

		/// <summary>
		/// Extracts the value of an XML node referenced by the specified XPath expression.
		/// </summary>
		/// <param name="xpath">The XPath of the XML node whose value is to be extracted.</param>
		/// <param name="prefixesAndNamespaces">Optional sequence of prefixes and namespace URIs corresponding to the namespaces referenced by the xpath.</param>
		/// <returns>The node's value as a string or, if no match is found, <code>null</code>.</returns>
		FunctionExpression ExtractSingleValue(string xpath, params string[] prefixesAndNamespaces);

		/// <summary>
		/// Extracts the value of an XML node referenced by the specified XPath expression.
		/// </summary>
		/// <param name="xpath">The XPath of the XML node whose value is to be extracted.</param>
		/// <param name="prefixesAndNamespaces">Optional sequence of prefixes and namespace URIs corresponding to the namespaces referenced by the xpath.</param>
		/// <returns>The node's value as a string or, if no match is found, <code>null</code>.</returns>
		FunctionExpression ExtractSingleValue(XPathExpression xpath, params string[] prefixesAndNamespaces);

		/// <summary>
		/// Truncates the date or time conveyed by this expression to the specified <see cref="DateTimePart"/>.
		/// </summary>
		/// <param name="dateTimePart">The date time part.</param>
		FunctionExpression Truncate(DateTimePart dateTimePart);
	}
}
