/*
 * Extension methods on the View collection that wrap a bare expression in a ViewExpression, so
 * callers can add or insert views without building the wrapper. The shorter overloads use a result
 * limit of 1, which is also what ExpressionBuilder.ReadXml assumes when MaxResults is missing.
 */
using System.Collections.ObjectModel;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    /// <summary>
    /// Helper class for the FluentExpression Builders
    /// </summary>
    public static class ExpressionBuilderHelper
    {
        /// <summary>
        /// Extension method to efficiently add an expression to the ViewExpressionList
        /// </summary>
        /// <param name="collection">Collection being added to</param>
        /// <param name="expression">Expression to add to the collection</param>
        public static void Add(this Collection<Foundation.Query.ViewExpression> collection, Expression expression)
        {
            // Delegates with a result limit of 1.
            Add(collection, expression, 1);
        }

        /// <summary>
        /// Extension method to efficiently add an expression to the ViewExpressionList
        /// </summary>
        /// <param name="collection">Collection being added to</param>
        /// <param name="expression">Expression to add to the collection</param>
        /// <param name="maxResults">The maximum amount of results to return for this expression.</param>
        public static void Add(this Collection<Foundation.Query.ViewExpression> collection, Expression expression, int maxResults)
        {
            // The limit is passed on as given; no range check happens here.
            collection.Add(new ViewExpression(expression, maxResults));
        }

        /// <summary>
        /// Extention method to efficiently Insert an expression to the ViewExpressionList
        /// </summary>
        /// <param name="collection">Collection being added to</param>
        /// <param name="index">The index to insert into</param>
        /// <param name="expression">The expression to add to the collection</param>
        public static void Insert(this Collection<Foundation.Query.ViewExpression> collection, int index, Expression expression)
        {
            // Also defaults the result limit to 1.
            Insert(collection, index, expression, 1);
        }

        /// <summary>
        /// Extention method to efficiently Insert an expression to the ViewExpressionList
        /// </summary>
        /// <param name="collection">Collection being added to</param>
        /// <param name="index">The index to insert into</param>
        /// <param name="expression">The expression to add to the collection</param>
        /// <param name="maxResults">The maximum amount of results to return for this expression</param>
        public static void Insert(this Collection<Foundation.Query.ViewExpression> collection, int index, Expression expression, int maxResults)
        {
            // Index rules are those of Collection.Insert: an index below 0 or above Count throws
            // ArgumentOutOfRangeException.
            collection.Insert(index, new ViewExpression(expression, maxResults));
        }
    }
}
