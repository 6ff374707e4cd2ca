#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using Welrero.CommunicationCentre.Core.EntityCore;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Query;

#endregion Using Directives

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    public partial class SqlPersistenceProvider: PersistenceProvider, IDisposable
    {
    }
    
    public partial class SqlPersistenceProvider
    {
        private partial class Helper
        {
            internal static string GetAlias(ref string criterionPath, ObjectExpression expression, Map map, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
            {
                string alias = null;

                // (Main Execution Branch) Try to find a mapping for the expression's [Tree_Key] and [Map_Key] combination in the expression's tree.
                var pair = expressionTree
                    .FirstOrDefault(k => k.Key.Equals(expression)).Value;

                if (pair != null && pair.Second.ContainsKey(map))
                {
                    // (Execution Branch) Store the alias.
                    alias = pair.Second[map];
                }

                // Try to find a mapping for the expression's BaseExpression [Tree_Key] and [Map_Key] combination in the expression's tree.
                if (alias == null && expression.BaseExpression != null && !(expression.BaseExpression is ExpressionBuilder))
                {
                    pair = expressionTree
                        .FirstOrDefault(k => k.Key.Equals(expression.BaseExpression)).Value;

                    if (pair != null && pair.Second.ContainsKey(map))
                    {
                        // (Execution Branch) Store the alias.
                        alias = pair.Second[map];
                    }
                }

                // Try to find a mapping for the criterionPath [Path_Key] and [Map_Key] combination in the expression's tree.
                if (alias == null && criterionPath.Contains('_'))
                {
                    string path = criterionPath;

                    // Get the full path of the property
                    pair = expressionTree
                        .FirstOrDefault(k => k.Value.First == path).Value;

                    // Backwards compatibility whereby "this" is implied and not represented in the query's path
                    // Assume that the criterion is a subexpression ("_this"):
                    if (pair == null && path.EndsWith(@"_this", StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(0, criterionPath.Length - 5);

                        pair = expressionTree
                            .FirstOrDefault(k => k.Value.First == path).Value;
                    }

                    if (pair != null && pair.Second.ContainsKey(map))
                    {
                        // (Execution Branch) Store the alias.
                        alias = pair.Second[map];
                    }
                }

                if (alias == null && expressionTree[expression.Builder].Second.ContainsKey(map))
                {
                    alias = expressionTree[expression.Builder].Second[map];
                }

                return alias;
            }

            // Gets a specific Pair<string, Dictionary<Map, string>> from the expressionTree.
            internal static Pair<string, Dictionary<Map, string>> GetExpressionLeaf(Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree, Expression expression)
            {
                Expression key = expressionTree.Keys.FirstOrDefault(k => Equals(k, expression));
                if (key != null)
                {
                    return expressionTree[key];
                }
                return null;
            }

            internal static string GetLogicalExpressionFormat(LogicalExpression expression)
            {
                string format = "";
                switch (expression.Operator.Operator)
                {
                    case ExpressionOperators.And:
                        format = "and\r\n(\r\n{0}and{1}{2})\r\n";
                        break;
                    case ExpressionOperators.Or:
                        format = "and\r\n(\r\n{0}or{1}{2})\r\n";
                        break;
                    case ExpressionOperators.Xor:
                        // (LE or RE) and not (LE and RE)
                        format = "and\r\n(\r\n\t(\r\n\t{0}\tor{1}{2}\t)\r\nand\r\n\tnot\r\n\t(\r\n\t{0}\tand{1}{2}\t)\r\n)\r\n";
                        break;
                    case ExpressionOperators.Not:
                        if (expression.LeftHandSide is LogicalExpression && (expression.LeftHandSide as LogicalExpression).Operator.Operator == ExpressionOperators.Not)
                        {
                            format = "and{0}";
                        }
                        else
                        {
                            format = "and\tnot\r\n(\r\n{0})\r\n";
                        }
                        break;
                    default:
                        throw new InvalidExpressionException("Invalid expression: unsupported operator '{0}'", expression.Operator.Operator);
                }
                return format;
            }

            // Combines the second where fragment (may be empty) with the first according to the rules implied by the operator.
            internal static void CombineWhereParts(LogicalExpression expression, StringBuilder where, ref StringBuilder leftWhere, ref StringBuilder rightWhere)
            {
                // Indent the where part if it's already in parenthesis, as it'll be wrapped in more parenthesis.
                if (leftWhere.Length > 5 && leftWhere[5] == '(')
                {
                    // Indent the string
                    leftWhere = leftWhere.Replace("\r\n", "\r\n\t").Insert(0, '\t');
                    // Get rid of the last indentation to even it out.
                    leftWhere = leftWhere.Remove(leftWhere.Length - 1, 1);
                }
                if (rightWhere.Length > 5 && rightWhere[5] == '(')
                {
                    // Indent the string
                    rightWhere = rightWhere.Replace("\r\n", "\r\n\t").Insert(0, '\t');
                    // Get rid of the last indentation to even it out.
                    rightWhere.Remove(rightWhere.Length - 1, 1);
                }
                var format = GetLogicalExpressionFormat(expression);

                // Remove the 'and' from the beginning if there is one.
                if (leftWhere.Length > 6)
                {
                    if (leftWhere[0] == '\t')
                    {
                        leftWhere = leftWhere.Remove(0, (leftWhere[4] == '\r') ? 6 : 4);
                    }
                    else
                    {
                        leftWhere = leftWhere.Remove(0, (leftWhere[3] == '\r') ? 5 : 3);
                    }
                }
                if (rightWhere.Length > 6)
                {
                    if (rightWhere[0] == '\t')
                    {
                        rightWhere = rightWhere.Remove(0, (rightWhere[4] == '\r') ? 6 : 4);
                    }
                    else
                    {
                        rightWhere = rightWhere.Remove(0, (rightWhere[3] == '\r') ? 5 : 3);
                    }
                }

                // '(' (the parenthesis character) can occur either at the beginning of the string by itself, or following one of the indentation characters.
                where.AppendFormat(format, leftWhere, (rightWhere.Length > 0 && (rightWhere[0] == '(' || rightWhere[1] == '(')) ?
                                                            ((expression.Operator.Operator == ExpressionOperators.Xor) ? "\r\n\t" : "\r\n")
                                                            :
                                                            string.Empty,
                                                     rightWhere);
            }
        } // !Helper
    }
}
