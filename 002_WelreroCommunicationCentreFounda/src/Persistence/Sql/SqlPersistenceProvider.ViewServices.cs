/*
 * Builds the SQL pieces for reading business objects through database views. Each view expression
 * becomes a select-list column, its joins are merged into a shared join list, and parameters from
 * separate query parts are merged, with clashing names renamed. The BuildViewColumn overloads
 * dispatch on expression type. For criteria they read and extend a shared dictionary that maps
 * expressions to path strings and table aliases, so columns built later reuse aliases chosen
 * earlier. CreateViewCommand builds a query that yields only business object ids, then wraps it so
 * each id is passed to a table-valued view, while CreateApplyViewCommand queries one id directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Security.Cryptography;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;
using System.Data.SqlClient;
using System.Data.Common;
using System.Globalization;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    public partial class SqlPersistenceProvider
    {
        #region Nested type: Helper

        private partial class Helper
        {
            /// <summary>
            /// Private and empty, so Helper cannot be created outside the class and serves only
            /// through its static members.
            /// </summary>
            private Helper()
            { }

            internal static string CombineParameters(Dictionary<string, object> commandParameters, Dictionary<string, object> commandParametersToCombine, string @where)
            {
                foreach (var key in commandParametersToCombine.Keys)
                {
                    if (!commandParameters.ContainsKey(key))
                        commandParameters.Add(key, commandParametersToCombine[key]);
                    else if (!Equals(commandParameters[key], commandParametersToCombine[key]))
                    {
                        // The ordinal climbs past suffixes already used by the incoming set and
                        // past suffixes holding some other value. A suffix that already holds this
                        // same value is reused rather than duplicated.
                        var ordinal = 1;
                        while (commandParametersToCombine.ContainsKey(key + "_" + ordinal) ||
                               (commandParameters.ContainsKey(key + "_" + ordinal) && !Equals(commandParameters[key + "_" + ordinal], commandParametersToCombine[key])))
                            ordinal = ordinal + 1;
                        var newParameterKey = key + "_" + ordinal;
                        if (!commandParameters.ContainsKey(newParameterKey))
                            commandParameters.Add(newParameterKey, commandParametersToCombine[key]);
                        // Rewrites occurrences of the clashing key in @where so they point at the
                        // suffixed parameter, scanning forward from the character after the last
                        // match.
                        var index = 0;
                        while (true)
                        {
                            index = @where.IndexOf(key, index + 1, StringComparison.Ordinal);
                            if (index == -1)
                                break;
                            // A key at the very end of the text gets the suffix appended.
                            // Elsewhere the suffix is inserted directly after the key, but only
                            // when the key is not the start of a longer parameter name.
                            if (@where.Length == index + key.Length)
                                @where = @where + "_" + ordinal;
                            else if (!Char.IsLetterOrDigit(@where[index + key.Length]) && @where[index + key.Length] != '_') // Look ahead and check
                                @where = @where.Insert(index + key.Length, "_" + ordinal);
                        }
                    }
                }
                return @where;
            }

            /// <summary>
            /// Returns a composite format string with two placeholders for naming the SQL
            /// parameters of one operand of an operator. It returns null when the operator takes no
            /// parameter and throws when the ordinal exceeds what the operator accepts.
            /// </summary>
            internal static string GetParameterFormat(ExpressionOperators op, int ordinal)
            {
                switch (op)
                {
                    case ExpressionOperators.Between:
                    case ExpressionOperators.NotBetween:
                        // Between and NotBetween take exactly two operands: ordinal 0 is the lower
                        // bound and ordinal 1 the upper bound.
                        if (ordinal == 0) return "@{0}_{1}_LowerBound";
                        if (ordinal == 1) return "@{0}_{1}_UpperBound";
                        throw new InvalidExpressionException("Query operator '{0}' expects two parameters", op);
                    case ExpressionOperators.DoesNotMatch:
                    case ExpressionOperators.Matches:
                        if (ordinal == 0) return "@{0}_{1}_Pattern";
                        throw new InvalidExpressionException("Query operator '{0}' expects a single parameter", op);
                    case ExpressionOperators.GreaterThan:
                    case ExpressionOperators.GreaterThanOrEqual:
                    case ExpressionOperators.Is:
                    case ExpressionOperators.IsNot:
                    case ExpressionOperators.LessThan:
                    case ExpressionOperators.LessThanOrEqual:
                    case ExpressionOperators.Like:
                    case ExpressionOperators.NotLike:
                    case ExpressionOperators.Exists:
                        if (ordinal == 0) return "@{0}_{1}";
                        throw new InvalidExpressionException("Query operator '{0}' expects a single parameter", op);
                    case ExpressionOperators.In:
                    case ExpressionOperators.NotIn:
                        // In and NotIn accept any number of operands, each numbered by its
                        // ordinal, so ordinal 3 yields "@{0}_{1}_Value3".
                        return "@{0}_{1}_Value" + ordinal;
                    case ExpressionOperators.IsNotNull:
                    case ExpressionOperators.IsNull:
                        // Null tests compare against no value, so no parameter name is produced.
                        return null;
                    default:
                        throw new InvalidExpressionException("Query operator '{0}' is unsupported for non-local queries", op);
                }
            }
        }

        #endregion

        #region Singleton implementation

        /// <summary>
        /// Static, so one instance is shared by every provider of this class.
        /// </summary>
        private static object _syncRootRelationalSchema = new object();
        
        #endregion

        #region Class Methods

        // This method expands the required joins for the view column
        // expression.
        //
        // This needs a little explanation.
        // I know there must be a better way to handle this, but what we are trying
        // to address is this.
        // If a member of a view criterion is used by a criterion, we need to use
        // that alias instead of building new one because it will result to error.
        // There are cases where multiple columns in a view use the same alias. We
        // need to handle those cases
        private void ExpandJoinsForViewExpression(Collection<string> joins, StringBuilder viewColumnWhereBuilder, Collection<string> viewColumnJoins, Expression currentViewExpression, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // Only joins whose text contains the key for this expression are considered. The last
            // matching join is treated as the main join for the column.
            var viewColumnFilteredJoins = FilterViewJoins(viewColumnJoins, currentViewExpression, expressionTree);
            var joinCount = viewColumnFilteredJoins.Count();

            if (joinCount == 0)
                return;

            // Every join except the last is added once, as a left join. A join counts as present
            // when any existing entry merely contains its text, so an entry already extended with
            // a condition still matches.
            for (var ctr = 0; ctr < joinCount - 1; ctr++)
            {
                var currentViewColumnJoin = viewColumnFilteredJoins.ElementAt(ctr);

                if (!(joins.Any(s => s.Contains(currentViewColumnJoin))))
                {
                    if (currentViewColumnJoin.StartsWith("left", StringComparison.OrdinalIgnoreCase))
                        joins.Add(currentViewColumnJoin);
                    else
                        joins.Add("left "+currentViewColumnJoin);
                }
            }


            // The main join carries the view column's condition text after a space. It replaces an
            // existing entry that contains it, which keeps the join's position and avoids a second
            // join with the same alias.
            var currentMainViewColumnJoin = viewColumnFilteredJoins.ElementAt(joinCount - 1);
            var existingJoin = joins.FirstOrDefault(s => s.Contains(currentMainViewColumnJoin));
            if (existingJoin != null)
            {
                var joinIndex = joins.IndexOf(existingJoin);

                // A join that already starts with "left" in any letter case is kept as written.
                // Any other join is prefixed with "left " so a missing related row does not drop
                // the business object.
                if (currentMainViewColumnJoin.StartsWith("left", StringComparison.OrdinalIgnoreCase))
                    joins[joinIndex] = currentMainViewColumnJoin + (viewColumnWhereBuilder.Length > 0 ? " " + viewColumnWhereBuilder : string.Empty);
                else
                    joins[joinIndex] = "left " + currentMainViewColumnJoin + (viewColumnWhereBuilder.Length > 0 ? " " + viewColumnWhereBuilder : string.Empty);
            }
            else
            {
                if (currentMainViewColumnJoin.StartsWith("left", StringComparison.OrdinalIgnoreCase))
                    joins.Add(currentMainViewColumnJoin + (viewColumnWhereBuilder.Length > 0 ? " " + viewColumnWhereBuilder : string.Empty));
                else
                    joins.Add("left " + currentMainViewColumnJoin + (viewColumnWhereBuilder.Length > 0 ? " " + viewColumnWhereBuilder : string.Empty));
            }
        }

        // this method uses the main view expression and checks if it
        // contains a reference to the select expression
        private bool CheckForSelectExpression(Expression expression)
        {
            if (expression is SelectExpression)
                return true;

            if (expression is CriterionExpression)
                return CheckForSelectExpression(((CriterionExpression)expression).BaseExpression);

            if (expression is FunctionExpression)
                return CheckForSelectExpression(((FunctionExpression)expression).BaseExpression);

            // Any other expression type, including logical and relation expressions, ends the walk
            // without finding a select.
            return false;
        }

        // this method filters out all the view column join list
        // and returns a collection of strings
        private IEnumerable<string> FilterViewJoins(Collection<string> viewColumnJoins, Expression currentViewExpression, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // For a logical expression, the joins of both sides are merged, and Union drops
            // duplicates. A missing right-hand side leaves only the left-hand joins.
            if (currentViewExpression is LogicalExpression logicalExpression)
            {
                var leftHandSideJoins = FilterViewJoins(viewColumnJoins, logicalExpression.LeftHandSide, expressionTree);
                if (logicalExpression.RightHandSide != null)
                {
                    var rightHandSideJoins = FilterViewJoins(viewColumnJoins, logicalExpression.RightHandSide, expressionTree);
                    return leftHandSideJoins.Union(rightHandSideJoins);
                }
                return leftHandSideJoins;
            }

            // For a relation expression, only its left-hand side decides the joins.
            if(currentViewExpression is RelationExpression relationExpression)
                return FilterViewJoins(viewColumnJoins, relationExpression.LeftHandSide, expressionTree);

            string currentViewExpressionKey = null;
            // When the expression itself is a known key, the walk climbs to the expression sitting
            // directly on the builder, and that expression's path string becomes the match key.
            if (expressionTree.Keys.Any(k => Equals(k, currentViewExpression)))
            {
                Expression baseExpression = currentViewExpression;

                while (!(baseExpression.BaseExpression is ExpressionBuilder))
                    baseExpression = baseExpression.BaseExpression;
                currentViewExpressionKey = Helper.GetExpressionLeaf(expressionTree, baseExpression).First;
            }
            else
            {
                // Otherwise the nearest SelectExpression up the base chain supplies the key.
                // Failing that, the nearest ObjectExpression does.
                SelectExpression selectExpression = null;
                var baseExpression = currentViewExpression;
                while (baseExpression != null)
                {
                    selectExpression = baseExpression as SelectExpression;
                    if (selectExpression != null)
                        break;
                    baseExpression = baseExpression.BaseExpression;
                }

                if (selectExpression != null)
                    currentViewExpressionKey = Helper.GetExpressionLeaf(expressionTree, selectExpression).First;
                else
                {
                    ObjectExpression objectExpression = null;
                    baseExpression = currentViewExpression;
                    while (baseExpression != null)
                    {
                        objectExpression = baseExpression as ObjectExpression;
                        if (objectExpression != null)
                            break;
                        baseExpression = baseExpression.BaseExpression;
                    }
                    currentViewExpressionKey = Helper.GetExpressionLeaf(expressionTree, objectExpression).First;
                }
            }

            // Matching is by substring on the join text. The result is a deferred LINQ query, so
            // it reads viewColumnJoins again each time it is enumerated.
            return viewColumnJoins.Where(j => j.Contains(currentViewExpressionKey));
        }

        private string BuildViewColumn(int ordinal, Expression expression, StringBuilder @where, Collection<string> joins, string criterionPath, StringBuilder columns, Dictionary<string, object> parameters, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // Constants become string literals formatted with the invariant culture and with
            // single quotes doubled. For example, O'Brien at ordinal 2 with no name gives
            // "'O''Brien' as [Value2]". A closing bracket in the alias is doubled so the alias
            // stays bracket-quoted.
            if (expression is ConstantExpression constantExpression)
            {
                var constantValue = Convert.ToString(constantExpression.Value, CultureInfo.InvariantCulture)?.Replace("'", "''");
                var column = string.Format(CultureInfo.InvariantCulture, "\t'{0}' as [{1}],\r\n", constantValue, (constantExpression.Name ?? "Value" + ordinal).Replace("]", "]]"));
                columns.Append(column);
                return column;
            }
            // The typed variable makes overload resolution pick the CriterionExpression or
            // FunctionExpression overload instead of recursing into this method.
            if (expression is CriterionExpression criterionExpression)
                return BuildViewColumn(ordinal, criterionExpression, @where, joins, criterionPath, columns, parameters, expressionTree);
            if (expression is FunctionExpression functionExpression)
                return BuildViewColumn(ordinal, functionExpression, @where, joins, criterionPath, columns, parameters, expressionTree);
            if (expression is LogicalExpression logicalExpression)
            {
                // Logical and relation expressions are rendered as WHERE text into a fresh
                // builder. Any joins they need are added to the shared join list.
                var builder = new StringBuilder();
                BuildWherePartForLogicalExpression(logicalExpression, criterionPath, builder, parameters, joins, expressionTree);
                // Drops the first three or four characters of the condition, depending on whether
                // the fourth is a carriage return. The rest is wrapped in a case expression
                // yielding 1 or 0, named by Name or by operator plus "_result" plus ordinal.
                var column = string.Format(CultureInfo.InvariantCulture, "\t(case when ({0}) then 1 else 0 end) as [{1}],\r\n", builder.Remove(0, builder[3] == '\r' ? 3 : 4) /*remove carriage return*/, (expression.Name ?? logicalExpression.Operator.Operator + "_result" + ordinal).Replace("]", "]]"));
                columns.Append(column);
                return column;
            }
            if (expression is RelationExpression relationExpression)
            {
                var builder = new StringBuilder();
                BuildWherePartForRelationExpression(relationExpression, criterionPath, builder, parameters, joins, expressionTree);
                var column = string.Format(CultureInfo.InvariantCulture, "\t(case when ({0}) then 1 else 0 end) as [{1}],\r\n", builder.Remove(0, builder[3] == '\r' ? 3 : 4) /*remove carriage return*/, (expression.Name ?? relationExpression.Operator.Operator + "_result" + ordinal).Replace("]", "]]"));
                columns.Append(column);
                return column;
            }

            // An OrderExpression is the only remaining supported type. Anything else throws.
            if (!(expression is OrderExpression orderExpression))
                throw new InvalidExpressionException(Resources.Unsupported, "Expression", "ViewExpression", expression.GetType().Name);

            // The ordered expression's own column is built first, and an order without a name
            // keeps that column unchanged.
            var selectColumn = BuildViewColumn(ordinal, orderExpression.BaseExpression, @where, joins, criterionPath, columns, parameters, expressionTree);
            if(string.IsNullOrEmpty(expression.Name))
                return selectColumn;

            // Replaces only the last bracketed alias. For example, "\t[t].[Col] as [t_Col1],\r\n"
            // with name Total becomes "\t[t].[Col] as [Total],\r\n".
            var columnNameStart = selectColumn.LastIndexOf('[') + 1;
            var colmnNameEnd = selectColumn.LastIndexOf(']');
            var updateSelectColumn = selectColumn.Substring(0, columnNameStart) + expression.Name.Replace("]", "]]") + selectColumn.Substring(colmnNameEnd);
            // The text already appended to columns is swapped in place, so the column list holds
            // the renamed alias.
            columns.Replace(selectColumn, updateSelectColumn);
            return updateSelectColumn;
        }

        private string BuildViewColumn(int ordinal, CriterionExpression expression, StringBuilder @where, Collection<string> joins, string criterionPath, StringBuilder columns, Dictionary<string, object> commandParameters, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // A criterion must resolve to a mapped member, because its entity map and column name
            // are looked up next.
            if (expression.Member == null)
                throw new InvalidExpressionException("'{0}' is invalid: it is not a known member", expression.MemberName);

            // Adds the criterion's joins and conditions before the alias lookup below relies on
            // the expression tree.
            BuildCriterionPart(expression, criterionPath, @where, joins, false, commandParameters, expressionTree);

            var mapping = Session.Schema.FindMap(expression.Member.DeclaringEntity);
            var column = mapping.FindColumnMap(expression.Member).Column.Name;

            // An expression seen for the first time is registered under the current path extended
            // by "_" and its member name. The path returned by the registration is used from here
            // on.
            if (!expressionTree.Keys.Any(k => Equals(k, expression)))
            {
                criterionPath = criterionPath + "_" + expression.MemberName;
                criterionPath = Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First;
            }

            var dictionary = Helper.GetExpressionLeaf(expressionTree, expression).Second;
            string name = null;
            // An alias missing for this entity map is searched for in turn on the base
            // expression's entry, on the entry whose path equals criterionPath, and on the root
            // entry with an empty path. The result is stored so later columns reuse it.
            if (!dictionary.ContainsKey(mapping))
            {
                var pair = expressionTree.FirstOrDefault(k => Equals(k.Key, expression.BaseExpression)).Value;
                if (pair != null)
                    name = pair.Second.FirstOrDefault(k => k.Key == mapping).Value;
                // Only a path that contains an underscore is tried as a path lookup.
                if (name == null && criterionPath.Contains('_'))
                    name = expressionTree.FirstOrDefault(k => k.Value.First.Equals(criterionPath)).Value.Second.FirstOrDefault(k => k.Key == mapping).Value;
                if (name == null)
                    name = expressionTree.FirstOrDefault(k => string.IsNullOrEmpty(k.Value.First)).Value.Second.FirstOrDefault(k => k.Key == mapping).Value;

                dictionary.Add(mapping, name);
            }
            else
                name = dictionary[mapping];

            // A name assigned here stays on the expression. For example, alias t1, column Name and
            // ordinal 0 give "t1_Name0".
            expression.Name = expression.Name ?? name + '_' + column + ordinal;

            // Emits "[alias].[column] as [name]" with closing brackets in the name doubled.
            var columnListItem = string.Format(CultureInfo.InvariantCulture, "\t[{0}].[{1}] as [{2}],\r\n", name, column, expression.Name.Replace("]", "]]"));

            columns.Append(columnListItem);
            return columnListItem;
         }

        private string BuildViewColumn(int ordinal, FunctionExpression expression, StringBuilder @where, Collection<string> joins, string criterionPath, StringBuilder columns, Dictionary<string, object> commandParameters, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            object tempId;
            string tempInnerColumnName, tempInnerColumnConcat;
            // Builds the base expression first. Its out values seed the inner column text that the
            // operator-specific builders then transform.
            BuildCriterionPart(expression.BaseExpression, criterionPath, @where, joins, null, null, false, commandParameters, out tempId, out tempInnerColumnName, out tempInnerColumnConcat, expressionTree);

            // Each supported operator overwrites tempInnerColumnConcat with the SQL for the
            // column. Count, Extract, ExtractSingleValue and Truncate are the only operators
            // allowed in a view column.
            switch (expression.Operator.Operator)
            {
                case ExpressionOperators.Count:
                    BuildCountCriterion(expression, criterionPath, null, null, @where, joins, commandParameters, out tempInnerColumnConcat, out tempInnerColumnName, out tempId, expressionTree);
                    break;
                case ExpressionOperators.Extract:
                    BuildExtractCriterion(expression, criterionPath, tempInnerColumnConcat, null, out tempInnerColumnConcat, out tempInnerColumnName, expressionTree);
                    break;
                case ExpressionOperators.ExtractSingleValue:
                    BuildExtractSingleValueCriterion(expression, joins, new Collection<string>(), tempInnerColumnConcat, out tempInnerColumnConcat);
                    break;
                case ExpressionOperators.Truncate:
                    BuildTruncateCriterion(expression, null, tempInnerColumnConcat, out tempInnerColumnConcat, out tempId);
                    break;
                default:
                    throw new InvalidExpressionException(Welrero.CommunicationCentre.Foundation.Properties.Resources.PersistenceProvider_ExpressionOperatorNotSupported, expression.Operator.Operator);
            }

            // The column is named by Name, or by operator plus "_value" plus ordinal when there is
            // none.
            var columnListItem = string.Format(CultureInfo.InvariantCulture, "\t{0} as [{1}],\r\n", tempInnerColumnConcat, (expression.Name ?? expression.Operator.Operator + "_value" + ordinal).Replace("]", "]]"));
            columns.Append(columnListItem);
            return columnListItem;
        }

        #endregion

        #region Interface: IDisposable

        /// <summary>
        /// Disposes the object and optionally manages resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Specifies the object dictates which resources are cleaned.
        /// </summary>
        /// <param name="includeManaged">Used to dictate if managed resources are cleaned up.</param>
        protected virtual void Dispose(bool includeManaged)
        {
            // Connections are disposed only for an explicit dispose. The disposed flag is set
            // either way.
            if (includeManaged)
                foreach (var connection in _connections)
                    connection.Dispose();
            _isDisposed = true;
        }
        #endregion

        #region Overrides

        public override DbCommand CreateViewCommand(Expression expression, string viewName)
        {
            // -1 and Guid.Empty mean no row limit and no administration argument.
            return CreateViewCommand(expression, viewName, -1, Guid.Empty);
        }
        public override DbCommand CreateViewCommand(Expression expression, string viewName, int maxResults, Guid administrationId)
        {
            var resultExpression = expression.Clone() as Expression;

            // Assign the expression query type and columns if none already present

            if (resultExpression.Builder.QueryType == null)
                resultExpression.Builder.QueryType = typeof(BusinessObject);

            // The caller's view columns are replaced by the single Id column named
            // BusinessObjectId, so the inner query returns only ids for the table variable.
            resultExpression.Builder.View.Clear();

            //Create a criterion expression using Id and name as BusinessObjectId
            var criterionExpression = resultExpression.Builder["Id"];
            criterionExpression.Name = "BusinessObjectId";

            ExpressionBuilderHelper.Add(resultExpression.Builder.View, criterionExpression);

            var command = CreateViewCommand(resultExpression, maxResults);
            // Closing brackets are doubled so the view name fits inside one bracket-quoted
            // identifier.
            var quotedViewName = viewName.Replace("]", "]]");

            // The inner query fills @ids, and each id is then cross applied to the view function.
            // A maxResults below 1 adds no top, while 50 gives "select top 50 vw.*".
            if (administrationId == Guid.Empty)
            {
                const string commandFormat = "declare @ids table(BusinessObjectId uniqueidentifier)\r\ninsert into @ids\r\n{0}\t\r\n\r\nselect{1} vw.* from @ids\r\ncross apply [{2}](BusinessObjectId) as vw";
                command.CommandText = string.Format(CultureInfo.InvariantCulture, commandFormat, command.CommandText, maxResults < 1 ? string.Empty : " top " + maxResults, quotedViewName);
            }
            else
            {
                const string commandFormat = "declare @ids table(BusinessObjectId uniqueidentifier)\r\ninsert into @ids\r\n{0}\t\r\n\r\nselect{1} vw.* from @ids\r\ncross apply [{2}](BusinessObjectId, '{3}') as vw";
                // The administration id is written into the text as a quoted literal in the
                // default Guid format, passed as the view's second argument.
                command.CommandText = string.Format(CultureInfo.InvariantCulture, commandFormat, command.CommandText, maxResults < 1 ? string.Empty : " top " + maxResults, quotedViewName, administrationId);
            }

            return command;
        }
        public override DbCommand CreateApplyViewCommand(Guid businessObjectId, string viewName, Guid administrationId)
        {
            // Both null and empty names are rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(viewName))
                throw new ArgumentNullException(nameof(viewName));

            // Uses a new connection from CreateConnection and casts its command to SqlCommand for
            // AddWithValue.
            var command = CreateConnection().CreateCommand() as SqlCommand;
            var quotedViewName = viewName.Replace("]", "]]");

            if (administrationId == Guid.Empty)
            {
                command.CommandText = String.Format(CultureInfo.InvariantCulture, "select\r\n\t*\r\nfrom\r\n\t[{0}](@businessObjectId)", quotedViewName);
            }
            else
            {
                // A non-empty administration id selects the two-argument form of the view. Both
                // ids are bound as SQL parameters, not written into the text.
                command.CommandText = String.Format(CultureInfo.InvariantCulture, "select\r\n\t*\r\nfrom\r\n\t[{0}](@businessObjectId, @administrationId)", quotedViewName);
                command.Parameters.AddWithValue("@administrationId", administrationId);
            }

            command.Parameters.AddWithValue("@businessObjectId", businessObjectId);

            return command;
        }

        #endregion
    }
}
