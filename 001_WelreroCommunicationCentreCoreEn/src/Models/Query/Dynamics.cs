/*
 * Parses a string into a typed LINQ predicate with System.Linq.Dynamic.Core.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Query
{
    [ExcludeFromCodeCoverage]
    public static class Dynamics
    {
        /// <summary>
        /// The lambda takes one T; text such as Age &gt; 18 refers to T's members directly, and
        /// text that cannot be parsed throws.
        /// </summary>
        public static Expression<Func<T, bool>> GetPredicate<T>(this string stringExpression)
        {
            return DynamicExpressionParser.ParseLambda<T, bool>(new ParsingConfig(), true, stringExpression);
        }
    }
}
