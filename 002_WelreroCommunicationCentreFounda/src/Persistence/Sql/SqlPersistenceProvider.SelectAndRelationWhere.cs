/*
 * Turns select expressions and relation expressions (comparisons, between, in and exists) into SQL
 * where text, adding join clauses to joins and named values to commandParameters along the way.
 * Each BuildWherePartFor method calls an InitializeParameters overload to resolve table aliases
 * and parameter names, passes the criterion part and those names to Helper.BuildWhere, and then
 * binds the values. The expressionTree dictionary maps each expression to a pair: an alias path,
 * and a dictionary from Map to table alias. Expressions whose pairs hold the same dictionary
 * instance share their aliases. For select and exists subqueries the code checks that the base is
 * an ObjectExpression over a relational member, adjusts the element builder's query type and
 * session, and joins a derived entity back to its base tables before building the nested filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable
    {
        /// <summary>
        /// Builds the where text for a select over a relational member and binds its parameters. It
        /// works on a copy of expressionTree so alias additions made during the select do not leak
        /// into the caller's dictionaries, except for the builder aliases merged back at the end.
        /// </summary>
        private void BuildWherePartForSelectExpression(SelectExpression expression, string criterionPath, StringBuilder where, Dictionary<string, object> commandParameters, Collection<string> joins, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // The copy keeps one new dictionary per original dictionary instance, not one per
            // entry. If entries A and B share dictionary D, both get the same copy D', so later
            // additions through A are still seen through B.
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> temp = expressionTree;
            expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();
            foreach (KeyValuePair<Expression, Pair<string, Dictionary<Map, string>>> kp in temp)
            {
                if (!expressionTree.ContainsKey(kp.Key))
                {
                    Dictionary<Map, string> mappedTableNames = new Dictionary<Map, string>();
                    foreach (KeyValuePair<Map, string> mapKeyValuePair in kp.Value.Second)
                    {
                        mappedTableNames.Add(mapKeyValuePair.Key, mapKeyValuePair.Value);
                    }
                    // The == here compares dictionary references, so this picks every entry that
                    // shares kp's dictionary instance, including kp itself.
                    foreach (KeyValuePair<Expression, Pair<string, Dictionary<Map, string>>> kp2 in temp.Where(k => kp.Value.Second == k.Value.Second))
                    {
                        // Go through the rest of the list, setting this dictionary.
                        if (!expressionTree.ContainsKey(kp2.Key))
                        {
                            expressionTree.Add(kp2.Key, new Pair<string, Dictionary<Map, string>>(kp2.Value.First, mappedTableNames));
                        }
                    }
                }
            }
            object[] parameters;
            string[] parameterNames;
            string criterionPart = null;
            object value = expression.ElementExpression;
            // The ElementExpression goes in as the starting value, and the call may replace it
            // through the out argument. The call also fills parameterNames and criterionPart.
            InitializeParameters(expression, criterionPath, where, commandParameters, joins, value, out parameterNames, out criterionPart, out value, expressionTree);

            // Slot 0 holds the criterion part and the rest hold the parameter names. For example,
            // criterion part "c" with names {"@p0"} gives {"c", "@p0"}.
            parameters = new object[parameterNames.Length + 1];
            parameters[0] = criterionPart;
            for (int i = 0; i < parameterNames.Length; i++)
            {
                parameters[i + 1] = parameterNames[i];
            }
            // Select is always emitted with the Exists operator, and the value is never treated as
            // a value expression.
            SqlPersistenceProvider.Helper.BuildWhere(ExpressionOperators.Exists, false, where, value, parameterNames, parameters, criterionPart);

            if (parameterNames == null || parameterNames.Length == 0)
            {
                return;
            }

            // When value is an array, each name is bound to the element at the same index;
            // otherwise every name gets the same value. For example, {1, 5} with names {@a, @b}
            // binds @a=1 and @b=5.
            object[] values = value as object[];
            if (parameterNames.Length != 1)
            {
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    // A name that is already bound keeps its first value, and DBNull.Value is
                    // never bound here.
                    if (parameterNames[i] != null && !commandParameters.ContainsKey(parameterNames[i]) && value != DBNull.Value)
                    {
                        commandParameters.Add(parameterNames[i], values == null ? value : values[i]);
                    }
                }
            }
            else
            {
                if (parameterNames[0] != null && !commandParameters.ContainsKey(parameterNames[0]) && value != DBNull.Value)
                {
                    commandParameters.Add(parameterNames[0], values == null ? value : values[0]);
                }
            }

            // Copies aliases that the element's builder gained in the copied tree back into the
            // caller's dictionary for this expression, without overwriting existing keys. The
            // indexer throws KeyNotFoundException if the copy has no entry for that builder.
            if (temp.ContainsKey(expression))
            {
                Dictionary<Map, string> td = temp[expression].Second;
                foreach (KeyValuePair<Map, string> kc in expressionTree[expression.ElementExpression.Builder].Second)
                {
                    if (!td.ContainsKey(kc.Key))
                    {
                        td.Add(kc.Key, kc.Value);
                    }
                }
            }
            expressionTree = temp;
        }

        /// <summary>
        /// Resolves aliases, joins and the nested filter for a select, returning one parameter name
        /// and the criterion part for the base expression.
        /// </summary>
        private void InitializeParameters(SelectExpression expression, string criterionPath, StringBuilder where, Dictionary<string, object> commandParameters, Collection<string> joins, object value, out string[] parameterNames, out string criterionPart, out object newValue, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            newValue = value;
            parameterNames = new string[1];
            string param;
            // Builds the criterion for the base expression using the Exists parameter format at
            // index 0. The out arguments replace the local value and supply the parameter name and
            // criterion part.
            string c = BuildCriterionPart(expression.BaseExpression, criterionPath, where, joins, value, SqlPersistenceProvider.Helper.GetParameterFormat(ExpressionOperators.Exists, 0), false, commandParameters, out value, out param, out criterionPart, expressionTree);

            // With no path from the caller, the alias returned by BuildCriterionPart becomes the
            // path and is stored as this expression's alias.
            if (criterionPath == null)
            {
                criterionPath = c;

                SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First = c;
            }

            parameterNames[0] = param;

            // Now see if this select has a base query and use the join.
            ObjectExpression member = expression.BaseExpression as ObjectExpression;
            // A select must start from an ObjectExpression whose member is relational, because its
            // relationship name is what locates the RelationshipMap used for the join.
            if (member == null)
            {
                throw new InvalidExpressionException("Select expression is invalid: it must build on an ObjectExpression");
            }
            if (!member.Member.IsRelational)
            {
                throw new InvalidExpressionException("Select expression is invalid: the ObjectExpression it builds on must reference a relational member");
            }

            RelationshipMap joinedTo = this.Session.Schema.FindRelationshipMapByObjectRelationship(member.Member.EntityRelationship.Name);

            if (joinedTo == null)
            {
                throw new InvalidExpressionException("Select expression is invalid: the RelationshipMap for '{0}' is missing", member.Member.EntityRelationship.Name);
            }

            // Set the QueryType for the element this select builds upon.
            if (!member.Member.LinkedMember.DeclaringType.IsAssignableFrom(expression.ElementExpression.Builder.QueryType))
            {
                expression.ElementExpression.Builder.QueryType = member.Member.LinkedMember.DeclaringType;
            }
            // An element builder without a session borrows the base member's builder session.
            if (expression.ElementExpression.Builder.Session == null)
            {
                expression.ElementExpression.Builder.Session = member.Builder.Session;
            }

            Entity type = this.Session.Schema.EntitySchema.FindEntity(expression.ElementExpression.Builder.QueryType);
            Map childMap = this.Session.Schema.FindMap(type);

            // An element type with no mapping cannot be joined, so this throws with the type's
            // assembly-qualified name.
            if (childMap == null)
            {
                throw new PersistenceException(Resources.NoMapForType, expression.ElementExpression.Builder.QueryType.AssemblyQualifiedName);
            }

            // The element's alias becomes the path, and the builder is given the element's own
            // dictionary instance so that both see the same aliases.
            Pair<string, Dictionary<Map, string>> pair = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.ElementExpression, criterionPath);
            criterionPath = pair.First;

            SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.ElementExpression.Builder, criterionPath).Second = pair.Second;

            // If our actual Entity is derived from the parent entity, do a join back 
            // to the parent, then build this Select's where clause to the parent table.
            Entity baseType = ((expression.BaseExpression as ObjectExpression)).Entity;
            Dictionary<Map, string> joined = null;
            // Taken only when the element type is a proper subtype of the base entity. The derived
            // table must then be joined up to the parent's table before the filter can use the
            // parent's columns.
            if (!baseType.Equals(type) && baseType.EntityType.IsAssignableFrom(type.EntityType))
            {
                Map parentMap = MappingSchema.Current.FindMap(baseType);
                // When no entry has this alias, FirstOrDefault returns a default pair whose Value
                // is null, so joined stays null.
                KeyValuePair<Expression, Pair<string, Dictionary<Map, string>>> kp = expressionTree.FirstOrDefault(k => k.Value.First == criterionPath);
                if (kp.Value != null)
                {
                    joined = kp.Value.Second;
                }
                // When the alias owner's dictionary lacks the child map, the dictionary of the
                // builder entry for the child's entity is used instead.
                if (!joined.ContainsKey(childMap))
                {
                    kp = expressionTree.FirstOrDefault(k => k.Key is ExpressionBuilder && ((ExpressionBuilder)k.Key).Entity.Equals(childMap.Entity));
                    joined = kp.Value.Second;
                }
                if (!joined.ContainsKey(childMap))
                {
                    // The child gets its table name as its alias when there is no path, or path +
                    // "_this" when the path differs from the table name. When the path already
                    // equals the table name, no entry is added.
                    if (string.IsNullOrEmpty(criterionPath))
                    {
                        joined.Add(childMap, childMap.Table.Name);
                    }
                    else if (criterionPath != childMap.Table.Name)
                    {
                        joined.Add(childMap, criterionPath + "_this");
                    }
                }

                int inc = 1;
                // Walks BasedOnMap from the child up to the parent map and emits one join per
                // level. With path "p" and two levels, the base tables get aliases "p_base1" and
                // "p_base2", unless an alias is already recorded for that table.
                for (Map m = childMap; !m.Equals(parentMap); m = m.BasedOnMap)
                {
                    Relationship basedOnRelationship = m.BasedOnRelationship;
                    if (basedOnRelationship == null)
                    {
                        // A level without a based-on relationship cannot be joined upward, so the
                        // walk stops with an exception.
                        throw new PersistenceException(Resources.MissingBasedOnRelationship, m.Entity.EntityType.AssemblyQualifiedName);
                    }

                    string tableAlias = null;
                    Map parentTable = MappingSchema.Current.FindMap(basedOnRelationship.Child);

                    if (joined.ContainsKey(parentTable))
                    {
                        tableAlias = joined[parentTable];
                    }
                    else
                    {
                        tableAlias = criterionPath + "_base" + inc++;
                        joined.Add(parentTable, tableAlias);
                    }

                    // Joins this level's table, under its own alias, to the base alias, matching
                    // the relationship's parent column on this table with its child column on the
                    // base table.
                    string join = string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", m.Table.Name, joined[m], basedOnRelationship.ColumnJoin.ParentColumn.Name, tableAlias, basedOnRelationship.ColumnJoin.ChildColumn.Name);

                    // A join counts as already present when any entry ends with the same text,
                    // ignoring case. This also catches entries that carry a prefix before the
                    // join.
                    if (!joins.Any(j => j.EndsWith(join, StringComparison.OrdinalIgnoreCase)))
                    {
                        joins.Add(join);
                    }
                }
                StringBuilder tempWhere = new StringBuilder();
                // Only the joins and alias updates produced by this call are used; the where text
                // written to tempWhere is discarded.
                CreateFetchCommandFromType(parentMap, criterionPath, tempWhere, joins, expressionTree);
            }
            else
            {
                StringBuilder tempWhere = new StringBuilder();
                CreateFetchCommandFromType(childMap, criterionPath, tempWhere, joins, expressionTree);
            }

            // Make sure the elements of the relation set are in the _Joined list
            joined = SqlPersistenceProvider.Helper.GetExpressionLeaf(expressionTree, expression.ElementExpression).Second;

            foreach (KeyValuePair<Map, string> kp in SqlPersistenceProvider.Helper.GetExpressionLeaf(expressionTree, expression.BaseExpression).Second)
            {
                if (!joined.ContainsKey(kp.Key))
                {
                    joined.Add(kp.Key, kp.Value);
                }
            }

            // Appends the element expression's own filter to where using the resolved path, then
            // applies ExpandWhereForTransience, and finally assembles the select clause through
            // BuildSelectPart.
            BuildWherePart(expression.ElementExpression, criterionPath, where, commandParameters, joins, expressionTree);

            ExpandWhereForTransience(expression.ElementExpression, where, commandParameters, expressionTree);

            SqlPersistenceProvider.Helper.BuildSelectPart(expression, joins, criterionPart, member, joinedTo, childMap, expressionTree);
        }


        /// <summary>
        /// Builds the where text for one relation expression and binds its values to
        /// commandParameters.
        /// </summary>
        private void BuildWherePartForRelationExpression(RelationExpression expression, string criterionPath, StringBuilder where, Dictionary<string, object> commandParameters, Collection<string> joins, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            string[] parameterNames;
            string criterionPart = null;
            // For Exists, the value is the right-hand side itself, or the constant's Value when
            // the right-hand side is a ConstantExpression. For any other operator, it is the
            // right-hand side evaluated with GetValue(null, Session), or null when there is no
            // right-hand side.
            object value = (expression.Operator.Operator == ExpressionOperators.Exists ? (expression.RightHandSide is ConstantExpression ? ((ConstantExpression)expression.RightHandSide).Value : (object)expression.RightHandSide) : (expression.RightHandSide == null ? null : expression.RightHandSide.GetValue(null, this.Session)));

            InitializeParameters(expression, criterionPath, where, commandParameters, joins, value, out parameterNames, out criterionPart, out value, expressionTree);

            object[] parameters = new object[parameterNames.Length + 1];
            
            parameters[0] = criterionPart;
            for (int i = 0; i < parameterNames.Length; i++)
            {
                parameters[i + 1] = parameterNames[i];
            }

            // The value-expression flag is true only when a right-hand side exists and reports
            // IsValueExpression.
            SqlPersistenceProvider.Helper.BuildWhere(expression.Operator.Operator, expression.RightHandSide != null && expression.RightHandSide.IsValueExpression(), where, value, parameterNames, parameters, criterionPart);

            if (parameterNames == null || parameterNames.Length == 0)
            {
                return;
            }

            object[] values = value as object[];
            if (parameterNames.Length != 1)
            {
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    if (parameterNames[i] != null && !commandParameters.ContainsKey(parameterNames[i]))
                    {
                        // Because && binds tighter than ||, this reads as (operator is neither Is
                        // nor IsNot) || value != DBNull. DBNull is therefore skipped only for Is
                        // and IsNot; for example, Equals with DBNull still binds it.
                        if (expression.Operator.Operator != ExpressionOperators.Is && expression.Operator.Operator != ExpressionOperators.IsNot || value != DBNull.Value)
                        {
                            commandParameters.Add(parameterNames[i], values == null ? value : values[i]);
                        }
                    }
                }
            }
            else
            {
                if (parameterNames[0] != null && !commandParameters.ContainsKey(parameterNames[0]))
                {
                    if (expression.Operator.Operator != ExpressionOperators.Is && expression.Operator.Operator != ExpressionOperators.IsNot || value != DBNull.Value)
                    {
                        // In the single-name case, an Expression value, such as an exists
                        // subquery, is never bound as a command parameter.
                        if (!(value is Expression))
                        {
                            commandParameters.Add(parameterNames[0], values == null ? value : values[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses how parameters are prepared by operator: Between and NotBetween, In and NotIn,
        /// and every other operator.
        /// </summary>
        private void InitializeParameters(RelationExpression expression, string criterionPath, StringBuilder where, Dictionary<string, object> commandParameters, Collection<string> joins, object value, out string[] parameterNames, out string criterionPart, out object newValue, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            criterionPart = null;
            if (expression.Operator.Operator == ExpressionOperators.Between || expression.Operator.Operator == ExpressionOperators.NotBetween)
            {
                parameterNames = InitializeBetweenParameters(expression, criterionPath, where, joins, value, commandParameters, ref criterionPart, expressionTree);
            }
            else if (expression.Operator.Operator == ExpressionOperators.In || expression.Operator.Operator == ExpressionOperators.NotIn)
            {
                parameterNames = InitializeInParameters(expression, ref criterionPath, where, joins, commandParameters, ref value, ref criterionPart, expressionTree);
            }
            else
            {
                InitializeParameters(expression, ref criterionPath, where, commandParameters, joins, ref value, ref criterionPart, out parameterNames, out newValue, expressionTree);
            }
            // The out value is always the local value. It is unchanged on the Between path, and it
            // reflects any update made through ref on the other two paths.
            newValue = value;
        }

        /// <summary>
        /// Handles plain comparisons and exists. Exists with a value right-hand side is treated
        /// like a comparison; any other exists builds a correlated subquery.
        /// </summary>
        private void InitializeParameters(RelationExpression expression, ref string criterionPath, StringBuilder where, Dictionary<string, object> commandParameters, Collection<string> joins, ref object value, ref string criterionPart, out string[] parameterNames, out object newValue, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            newValue = value;
            parameterNames = new string[1];
            string param;
            if (expression.Operator.Operator != ExpressionOperators.Exists || expression.RightHandSide.IsValueExpression())
            {
                // The path returned for the left-hand side replaces criterionPath, and the method
                // returns with a single parameter name.
                criterionPath = BuildCriterionPart(expression.LeftHandSide, criterionPath, where, joins, value, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, 0), false, commandParameters, out value, out param, out criterionPart, expressionTree);
                parameterNames[0] = param;
                return;
            }

            // Set the criterionPath to the left hand side's alias for the relationship
            if (!expressionTree.Keys.Any(k => object.Equals(k, expression)))
            {
                criterionPath = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First;
            }
            else
            {
                SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First = criterionPath;
            }
            // A fresh tree is used for the subquery's own aliases, while temp keeps the outer tree
            // for the lookups below.
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> temp = expressionTree;
            expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();

            Pair<string, Dictionary<Map, string>> leafPair = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath);
            // The expression and its builder share one alias dictionary in the new tree. It is
            // filled first from the expression's outer aliases and then from the builder's outer
            // aliases that are not yet present. First throws InvalidOperationException if the
            // outer tree lacks either key.
            Dictionary<Map, string> newLeafJoined = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.Builder, criterionPath).Second = leafPair.Second;
            foreach (KeyValuePair<Map, string> kp in temp.First(kp2 => object.Equals(kp2.Key, expression)).Value.Second)
            {
                newLeafJoined.Add(kp.Key, kp.Value);
            }
            foreach (KeyValuePair<Map, string> kp in temp.First(kp2 => object.Equals(kp2.Key, expression.Builder)).Value.Second)
            {
                if (!newLeafJoined.ContainsKey(kp.Key))
                {
                    newLeafJoined.Add(kp.Key, kp.Value);
                }
            }

            // Set the CriterionPath to the base object.
            criterionPath = BuildCriterionPart(expression.LeftHandSide, criterionPath, where, joins, value, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, 0), false, commandParameters, out value, out param, out criterionPart, expressionTree);

            // Set the parameter
            parameterNames[0] = param;

            // Now see if this select has a base query and use the join.
            ObjectExpression member = expression.LeftHandSide as ObjectExpression;
            // Like a select, an exists subquery needs a relational ObjectExpression on its left to
            // find the RelationshipMap that correlates it.
            if (member == null)
            {
                throw new InvalidExpressionException("Exists expression is invalid: it must build on an ObjectExpression");
            }

            if (!member.Member.IsRelational)
            {
                throw new InvalidExpressionException("Exists expression is invalid: the ObjectExpression it builds on must reference a relational member");
            }

            RelationshipMap joinedTo = this.Session.Schema.FindRelationshipMapByObjectRelationship(member.Member.EntityRelationship.Name);

            if (joinedTo == null)
            {
                throw new InvalidExpressionException("Exists expression is invalid: the RelationshipMap for '{0}' is missing", member.Member.EntityRelationship.Name);
            }

            // Set the QueryType for the element this select builds upon.
            if (!member.Member.LinkedMember.DeclaringType.IsAssignableFrom(expression.RightHandSide.Builder.QueryType))
            {
                expression.RightHandSide.Builder.QueryType = member.Member.LinkedMember.DeclaringType;
            }
            if (expression.RightHandSide.Builder.Session == null)
            {
                expression.RightHandSide.Builder.Session = member.Builder.Session;
            }

            Entity type = this.Session.Schema.EntitySchema.FindEntity(expression.RightHandSide.Builder.QueryType);
            Map childMap = this.Session.Schema.FindMap(type);

            if (childMap == null)
            {
                throw new PersistenceException(Resources.NoMapForType, expression.RightHandSide.Builder.QueryType.AssemblyQualifiedName);
            }

            // The child map is aliased as path + "_this" in the left-hand side's dictionary,
            // unless it already has an alias. For example, path "t1" gives "t1_this".
            Pair<string, Dictionary<Map, string>> leftPair = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.LeftHandSide, criterionPath);
            var leftJoined = leftPair.Second;
            if (!leftJoined.ContainsKey(childMap))
            {
                leftJoined.Add(childMap, criterionPath + "_this");
            }
            criterionPath = leftPair.First;

            // The subquery collects its joins and where text separately from the outer query;
            // where2 starts with tab- and line-break-indented "where" text.
            Collection<string> joins2 = new Collection<string>();
            StringBuilder where2 = new StringBuilder("\t\twhere\r\n\t");

            var rightPair = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.RightHandSide, criterionPath);
            criterionPath = rightPair.First;
            // The right-hand side shares the left-hand dictionary, and its builder is given that
            // dictionary only when the builder has no entry yet.
            rightPair.Second = leftJoined;
            
            if (!expressionTree.Keys.Any(k => object.Equals(k, expression.RightHandSide.Builder)))
            {
                SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.RightHandSide.Builder, criterionPath).Second = rightPair.Second;
            }

            // Only joins2 and the alias updates are used from this call; its where text goes into
            // a StringBuilder that is discarded.
            CreateFetchCommandFromType(childMap, criterionPath, new StringBuilder(), joins2, expressionTree);

            if (expression.RightHandSide != null)
            {
                // The right-hand side's filter goes into where2 and joins2. BuildExistsPart then
                // combines them with the criterion part and relationship map into the outer where.
                BuildWherePart(expression.RightHandSide, criterionPath, where2, commandParameters, joins2, expressionTree);

                ExpandWhereForTransience(expression.RightHandSide, where2, commandParameters, expressionTree);
            }

            BuildExistsPart(expression, where, criterionPart, member, joinedTo, joins2, where2, expressionTree);

            // temp is never null here, since it was taken from the tree argument that was already
            // dereferenced above.
            if (temp != null)
            {
                expressionTree = temp;
            }
        }
    }
}
