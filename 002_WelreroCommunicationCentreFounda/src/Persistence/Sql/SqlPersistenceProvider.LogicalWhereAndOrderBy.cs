/*
 * Generates SQL text fragments for a query: EXISTS subqueries over relationships, IN and BETWEEN
 * parameter lists, AND/OR/NOT combinations, transience date filters and ORDER BY lists. The
 * methods append into builders and collections owned by the caller (where, columns, joins,
 * subJoins) and add values to a shared commandParameters dictionary, so the caller decides the
 * order in which fragments are emitted. Table aliases are looked up through expressionTree, which
 * maps each expression to a criterion path and a Map-to-alias dictionary. Logical expressions
 * register and merge these dictionaries before building their operands, so both sides resolve each
 * table to the same alias.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
	public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable
	{
		#region Private Methods

		/// <summary>
		/// Build part of where clause for an exists expression
		/// </summary>
		/// <param name="expression">expression</param>
		/// <param name="where">where clause contribution from this expression</param>
		/// <param name="criterionPart">right-hand side</param>
		/// <param name="subJoins">Subjoins</param>
		private void BuildExistsPart(
			Query.Expression expression
			, StringBuilder where
			, string criterionPart
			, Query.ObjectExpression leftHandSide
			, Persistence.Schema.RelationshipMap relationshipMap
			, Collection<string> subJoins
			, StringBuilder subWhere
			, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// A relation expression supplies its right-hand side directly; any other expression is
			// read as a function expression and its first argument is used.
			Query.Expression rightHandSide = (expression is Query.RelationExpression) ? (expression as Query.RelationExpression).RightHandSide : (expression as Query.FunctionExpression).Arguments[0] as Query.Expression;

			// Map-to-alias dictionary for the right-hand side, used below to find the aliases of
			// the tables in the subquery.
			var expressionLeaves = Helper.GetExpressionLeaf(expressionTree, rightHandSide);
			var maps = expressionLeaves.Second;

			Persistence.Schema.Table table1, table2;
			Persistence.Schema.Map rightHandAssociateMap;
			// A direct relationship needs no extra table, because the subquery reads the table on
			// the far side of the member. Without one, the map holds two relationships through an
			// intermediate table that is joined in as [alias_association] in the else branch.
			if (relationshipMap.Relationship != null)
			{
				// A member on the parent side means the related rows live in the child table, and
				// the reverse for a member on the child side.
				Persistence.Schema.Table table = (leftHandSide.Member.IsParentSide ? relationshipMap.Relationship.Child : relationshipMap.Relationship.Parent);

				table1 = table;
				table2 = table;

				rightHandAssociateMap = this.Session.Schema.FindMap(table1);
			}
			else
			{
				// Picks the relationship on the opposite side of the member. Its child table
				// becomes the subquery's main table, and its parent table is joined in under the
				// alias suffix _association.
				Persistence.Schema.Relationship otherRelationship = (leftHandSide.Member.IsParentSide ? relationshipMap.ChildRelationship : relationshipMap.ParentRelationship);

				table1 = otherRelationship.Child;
				table2 = otherRelationship.Parent;

				rightHandAssociateMap = this.Session.Schema.FindMap(table1);

				var rightHandSideAlias = maps[rightHandAssociateMap];
				// Example: with alias t1, parent table X and columns A (parent) and B (child),
				// this adds "join [X] [t1_association] on [t1_association].[A] = [t1].[B]". The
				// join goes into the caller's subJoins list, so it is still there after this call
				// returns.
				subJoins.Add(string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}_association] on [{1}_association].[{2}] = [{1}].[{3}]", table2.Name, rightHandSideAlias, otherRelationship.ColumnJoin.ParentColumn.Name, otherRelationship.ColumnJoin.ChildColumn.Name));
			}

			// Each sub-join is placed on its own line, indented two tabs so it sits inside the
			// subquery.
			StringBuilder subjoin = new StringBuilder();
			foreach (string builder in subJoins)
			{
				subjoin.AppendLine("\t\t" + builder);
			}

			// Only when subWhere holds more than 13 characters: removes six characters from index
			// 9 if index 13 is a carriage return, otherwise four, then indents every following
			// line by two tabs. Text of 9 characters or fewer is left out of the subquery below.
			if (subWhere.Length > 13)
			{
				subWhere = subWhere.Remove(9, subWhere[13] == '\r' ? 6 : 4).Replace("\r\n", "\r\n\t\t");
			}

			string leftHandSideAlias = null;
			string tableName = null;
			// If the right-hand side queries the same entity as the associate map, that table and
			// its alias are the subquery root. Otherwise the right-hand entity's own map and table
			// are used instead.
			if (rightHandAssociateMap.Entity.Equals(rightHandSide.Builder.Entity))
			{
				leftHandSideAlias = maps[rightHandAssociateMap];
				tableName = table1.Name;
			}
			else
			{
				//Build a where clause to filter out lower entities from an existential lookup
				var rightHandRootAssociate = Persistence.Schema.MappingSchema.Current.FindMap(rightHandSide.Builder.Entity);

				leftHandSideAlias = maps[rightHandRootAssociate];
				tableName = rightHandRootAssociate.Table.Name;
			}

			//Build a complete exists subquery.
			where.AppendFormat(CultureInfo.InvariantCulture, @"and	exists
	(
		select
			1
		from
			[{0}] [{1}]
{2}{3}", tableName, leftHandSideAlias, subjoin, subWhere.Length > 9 ? subWhere.ToString() : string.Empty);

			// This is the column compared with criterionPart. For a direct relationship it is the
			// join's child or parent column, chosen by the member's side. Through an intermediate
			// table it is the parent column of the relationship on the member's side.
			Persistence.Schema.Column leftHandSideColumn;
			if (relationshipMap.Relationship != null)
			{
				leftHandSideColumn = (leftHandSide.Member.IsParentSide ? relationshipMap.Relationship.ColumnJoin.ChildColumn : relationshipMap.Relationship.ColumnJoin.ParentColumn);
			}
			else
			{
				// The intermediate-table branch compares against [alias_association] and the
				// direct branch against the root alias. Both close the exists parenthesis opened
				// above, so this text must follow the subquery header.
				leftHandSideColumn = (leftHandSide.Member.IsParentSide ? relationshipMap.ParentRelationship.ColumnJoin : relationshipMap.ChildRelationship.ColumnJoin).ParentColumn;
			}

			//Build the criteria...
			if (relationshipMap.Relationship != null)
			{
				where.AppendFormat(CultureInfo.InvariantCulture, @"and	[{0}].[{1}] = {2}
	)
", maps[rightHandAssociateMap], leftHandSideColumn.Name, criterionPart);
			}
			else
			{
				where.AppendFormat(CultureInfo.InvariantCulture, @"and	[{0}_association].[{1}] = {2}
	)
", maps[rightHandAssociateMap], leftHandSideColumn.Name, criterionPart);
			}
		}

		/// <summary>
		/// Build an array which can be used as an in clause.
		/// </summary>
		private string[] InitializeInParameters(
			Query.RelationExpression expression
			, ref string criterionPath
			, StringBuilder where
			, Collection<string> joins
			, Dictionary<string, object> commandParameters
			, ref object value
			, ref string criterionPart
			, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// The right-hand value must be enumerable, or an InvalidExpressionException is thrown
			// before anything is built.
			var iterator = (value as IEnumerable);
			if (iterator == null)
			{
				throw new Query.InvalidExpressionException("In Expression is invalid: right hand side does not implement System.IEnumerable");
			}

			var walk = iterator.GetEnumerator();
			var subValues = new ArrayList();
			var subCriterionParts = new ArrayList();
			// counter numbers the parameters and advances only for non-null items. For items {5,
			// null, 7}, the formats use 0 and 1, value becomes [converted 5, null, converted 7]
			// and the returned parts are [part 0, null, part 1].
			int counter = 0;

			// The first item always goes through BuildCriterionPart, and the criterion path it
			// returns replaces criterionPath for the remaining items. An empty sequence yields two
			// empty arrays and leaves criterionPart unchanged.
			if (walk.MoveNext())
			{
				object currentValue = walk.Current;
				string currentCriterionPart = null;
				
				if (currentValue != null)
				{
					criterionPath = BuildCriterionPart(expression.LeftHandSide
						, criterionPath
						, where
						, joins
						, currentValue
						, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, counter++)
						, false
						, commandParameters
						, out currentValue
						, out currentCriterionPart
						, out criterionPart
						, expressionTree);
				}

				// Null items are kept in position with a null criterion part, so both arrays stay
				// aligned with the input order.
				subValues.Add(currentValue);
				subCriterionParts.Add(currentCriterionPart);
			}
			
			while (walk.MoveNext())
			{
				object currentValue = walk.Current;
				string currentCriterionPart = null;

				//Build the criterion part on the fly; could be a property value we need to confirm to
				// e.g. from SomeProvider where Property in (SomeOtherProvider.Property) select Property
				if (currentValue != null)
				{
					// For later items, a plain criterion only needs a new parameter against the
					// established path. Any other left-hand side is rebuilt through
					// BuildCriterionPart, which also receives where and joins.
					var routineCriterion = expression.LeftHandSide as Query.CriterionExpression;

					//This is a *simple* criterion, so build it as a criterion path
					if (routineCriterion != null)
					{
						BuildParameter(criterionPath, routineCriterion, currentValue, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, counter++), commandParameters, out currentValue, out currentCriterionPart, out criterionPart, expressionTree);
					}
					else
					{
						//This is a function expression, more efficient to build an actual "where" criterion
						BuildCriterionPart(expression.LeftHandSide
							, criterionPath
							, where
							, joins
							, currentValue
							, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, counter++)
							, false
							, commandParameters
							, out currentValue
							, out currentCriterionPart
							, out criterionPart
							, expressionTree);
					}
				}

				subValues.Add(currentValue);
				subCriterionParts.Add(currentCriterionPart);
			}

			// value is replaced with an object array of the converted items, in input order, so
			// the caller sees the converted values.
			value = subValues.ToArray();

			return subCriterionParts.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Build an array which can be used as a between.
		/// </summary>
		private string[] InitializeBetweenParameters(Query.RelationExpression expression
			, string criterionPath, StringBuilder where
			, Collection<string> joins
			, object value
			, Dictionary<string, object> commandParameters
			, ref string criterionPart
			, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// Expects an array of two comparables, with the minimum at index 0 and the maximum at
			// index 1. The converted values are written back into this same array, so the caller
			// sees them through value.
			IComparable[] values = value as IComparable[];
			string[] criterionParts = new string[2];

			//Minimum
			object itemForTruncate = values[0];
			string tmpCriterionPart;

			// Parameter format index 0 for the minimum and 1 for the maximum keeps the two
			// parameter names distinct.
			BuildCriterionPart(expression.LeftHandSide
							, criterionPath
							, where
							, joins
							, itemForTruncate
							, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, 0)
							, false
							, commandParameters
							, out itemForTruncate
							, out tmpCriterionPart
							, out criterionPart
							, expressionTree);

			criterionParts[0] = tmpCriterionPart;
			values[0] = (IComparable)itemForTruncate;

			//Maximum
			itemForTruncate = values[1];

			// criterionPart ends up holding this second call's output, replacing what the first
			// call wrote.
			BuildCriterionPart(expression.LeftHandSide
							, criterionPath
							, where
							, joins
							, itemForTruncate
							, SqlPersistenceProvider.Helper.GetParameterFormat(expression.Operator.Operator, 1)
							, false
							, commandParameters
							, out itemForTruncate
							, out tmpCriterionPart
							, out criterionPart
							, expressionTree);

			criterionParts[1] = tmpCriterionPart;
			values[1] = (IComparable)itemForTruncate;

			return criterionParts;
		}

		/// <summary>
		/// Build the where part of a logical expression.
		/// </summary>
		/// <remarks>
		/// Supported for AND, OR and NOT operators only
		/// </remarks>
		private void BuildWherePartForLogicalExpression(Query.LogicalExpression expression
			, string criterionPath
			, StringBuilder where
			, Dictionary<string, object> commandParameters
			, Collection<string> joins
			, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// Each operand is built into its own builder so that Helper.CombineWhereParts can join
			// them with the operator.
			StringBuilder left = new StringBuilder();
			StringBuilder right = new StringBuilder();

			//Special case for the not operator which is unary, and doesn't have a righthand side
			if (expression.Operator.Operator == Query.ExpressionOperators.Not)
			{
				var nestedExpression = expression.LeftHandSide;

				//Check if we've got a double-negative, in which case skip it 
				Query.LogicalExpression logicalExpression = nestedExpression as Query.LogicalExpression;
				if (logicalExpression != null && logicalExpression.Operator.Operator == Query.ExpressionOperators.Not)
				{
					// The inner NOT's operand is built directly. The outer NOT expression is still
					// passed to CombineWhereParts, with an empty right side.
					nestedExpression = logicalExpression.LeftHandSide;
				}

				//simple case for not
				BuildWherePart(nestedExpression, criterionPath, left, commandParameters, joins, expressionTree);

				SqlPersistenceProvider.Helper.CombineWhereParts(expression, where, ref left, ref right);

				return;
			}

			// Each side collects its parameters in a separate dictionary, and they are merged into
			// commandParameters only after both sides are built.
			var commandParameters1 = new Dictionary<string, object>();
			Dictionary<Persistence.Schema.Map, string> leftExpMap;
			Dictionary<Persistence.Schema.Map, string> rightExpMap;

			//Catch if the left lhs is already processed
			var leftLhs = expression.LeftHandSide;
			// Registers the left operand only once. When its builder is not yet registered, the
			// builder is given the same Map-to-alias dictionary, so functions nested on functions
			// resolve to the same aliases.
			if (!expressionTree.Keys.Any(k => k.Equals(leftLhs)))
			{
				//Generate a root alias
				var tuple = Helper.UpdateExpressionTree(expressionTree, leftLhs, criterionPath);
				criterionPath = tuple.First;
				if (!expressionTree.Keys.Any(k => k.Equals(leftLhs.Builder)))
				{
					//Must account for functions on function(s)...
					Helper.UpdateExpressionTree(expressionTree, leftLhs.Builder, criterionPath).Second = tuple.Second;
				}
			}

			// This is the left operand's alias map. The loop below adds any table aliased only by
			// the logical expression's own entry.
			leftExpMap = Helper.GetExpressionLeaf(expressionTree, leftLhs).Second;
			// Registers the logical expression itself under the current criterion path and takes
			// its Map-to-alias dictionary.
			rightExpMap = Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).Second;

			//Transpose tables into hash table which share a root table.
			foreach (var map in rightExpMap)
			{
				// Only missing tables are copied, so aliases the left side already holds are never
				// overwritten.
				if (!leftExpMap.ContainsKey(map.Key))
				{
					leftExpMap.Add(map.Key, map.Value);
				}
			}

			//Build where part for left-hand side
			BuildWherePart(expression.LeftHandSide, criterionPath, left, commandParameters1, joins, expressionTree);

			//Prepare objects for next call
			if (expression.RightHandSide.Builder != expression.LeftHandSide.Builder)
			{
				// When the right operand uses a different builder, it inherits the left builder's
				// session. Its query type is replaced by the left's when it is missing or not
				// assignable to it, so both sides query compatible types.
				if (expression.RightHandSide.Builder.Session == null)
					expression.RightHandSide.Builder.Session = expression.LeftHandSide.Builder.Session;

				if (expression.RightHandSide.Builder.QueryType == null || !(expression.LeftHandSide.Builder.QueryType.IsAssignableFrom(expression.RightHandSide.Builder.QueryType)))
					expression.RightHandSide.Builder.QueryType = expression.LeftHandSide.Builder.QueryType;
			}

			var commandParameters2 = new Dictionary<string, object>();

			//Catch if the left rhs is already processed
			var rightLhs = expression.RightHandSide;
			// Same registration as for the left operand, using the criterion path produced so far.
			if (!expressionTree.Keys.Any(k => k.Equals(rightLhs)))
			{
				//Generate a root alias for left and right..
				var tuple = Helper.UpdateExpressionTree(expressionTree, rightLhs, criterionPath);
				criterionPath = tuple.First;
				if (!expressionTree.Keys.Any(k => k.Equals(leftLhs.Builder)))
				{
					//Must account for functions on function(s)...
					Helper.UpdateExpressionTree(expressionTree, leftLhs.Builder, criterionPath).Second = Helper.GetExpressionLeaf(expressionTree, leftLhs).Second;
				}
			}

			//Populate the right-hand side map
			var rightLhsMap = Helper.GetExpressionLeaf(expressionTree, rightLhs).Second;

			//Transpose any missing tables into the right-hand side map
			foreach (var map in rightExpMap)
			{
				// Fills in tables from the logical expression's map that the right operand lacks,
				// so the right side reuses the aliases already given to the left.
				if (!rightLhsMap.ContainsKey(map.Key))
				{
					rightLhsMap.Add(map.Key, map.Value);
				}
			}

			//Build where part for right-hand side
			BuildWherePart(expression.RightHandSide, criterionPath, right, commandParameters2, joins, expressionTree);

			//Initialise the where clause
			left = new StringBuilder(Helper.CombineParameters(commandParameters, commandParameters1, left.ToString()));
			// Each side's text and parameters go through Helper.CombineParameters together with
			// the shared commandParameters. The returned text replaces that side before the two
			// sides are combined.
			right = new StringBuilder(Helper.CombineParameters(commandParameters, commandParameters2, right.ToString()));

			Helper.CombineWhereParts(expression, where, ref left, ref right);
		}

		private void ExpandWhereForTransience(Query.Expression expression, StringBuilder where, Dictionary<string, object> commandParameters, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// For a select expression, the transience rules apply to its element expression.
			Query.SelectExpression selectExpression = expression as Query.SelectExpression;
			Query.Expression leftHandSide = (selectExpression == null ? expression : selectExpression.ElementExpression);

			// Filtering applies only when the query type implements ITransientBusinessObject and
			// its transience flags don't include every bit of All; otherwise nothing is appended.
			if (typeof(ITransientBusinessObject).IsAssignableFrom(leftHandSide.Builder.QueryType)
				&& (leftHandSide.Builder.Transience & Query.Transience.All) != Query.Transience.All)
			{
				// When the None flag test matches, a condition that is never true is appended, so
				// the query returns no rows.
				if ((leftHandSide.Builder.Transience & Query.Transience.None) == Query.Transience.None)
				{
					where.AppendLine("and	1 <> 1");
					return;
				}

				// The entity's StartDate and EndDate members are matched by alias, or by name when
				// there is no alias, ignoring case. They may be declared on different entities,
				// each mapped to its own table and alias.
				Persistence.Schema.Entity transientEntity = this.Session.Schema.EntitySchema.FindEntity(leftHandSide.Builder.QueryType);
				//This is the fetch start date for the entity..
				Persistence.Schema.Member startDateMember = transientEntity.AllMembers.Find(delegate(Persistence.Schema.Member member)
				{
					return string.Equals("StartDate", member.Alias ?? member.Name, StringComparison.OrdinalIgnoreCase);
				});

				Persistence.Schema.Entity startDateEntity = startDateMember.DeclaringEntity;
				Persistence.Schema.Map startDateMap = this.Session.Schema.FindMap(startDateEntity);

				Persistence.Schema.ColumnMap startDateColumnMap = startDateMap.FindColumnMap(startDateMember);

				//This is the fetch end date for the entity..
				Persistence.Schema.Member endDateMember = transientEntity.AllMembers.Find(delegate(Persistence.Schema.Member member)
				{
					return string.Equals("EndDate", member.Alias ?? member.Name, StringComparison.OrdinalIgnoreCase);
				});

				Persistence.Schema.Entity endDateEntity = endDateMember.DeclaringEntity;
				Persistence.Schema.Map endDateMap = startDateEntity == endDateEntity ?
					startDateMap : this.Session.Schema.FindMap(endDateEntity);

				Persistence.Schema.ColumnMap endDateColumnMap = endDateMap.FindColumnMap(endDateMember);

				// Aliases come from the expression tree entry of the left-hand side, so these maps
				// must already be registered there.
				var rootNodes = Helper.GetExpressionLeaf(expressionTree, leftHandSide).Second;
				string startMapAlias = rootNodes[startDateMap];
				// Parameter names embed the alias, e.g. alias t0 gives @t0_Transience_StartDate,
				// so each table gets its own pair. A name already present is not added again.
				string startParameterName = "@" + startMapAlias + "_Transience_StartDate";
				string endMapAlias = rootNodes[endDateMap];
				string endParameterName = "@" + endMapAlias + "_Transience_EndDate";

				// Defaults: the start parameter is tomorrow and the end parameter is today.
				// Current therefore matches rows with a start date that is null or before tomorrow
				// and an end date that is null or on or after today.
				if (!commandParameters.ContainsKey(startParameterName))
				{
					commandParameters.Add(startParameterName, DateTime.Today.AddDays(1));
				}
				if (!commandParameters.ContainsKey(endParameterName))
				{
					commandParameters.Add(endParameterName, DateTime.Today);
				}

				string criterion = "";

				if ((leftHandSide.Builder.Transience & Query.Transience.Historic) == Query.Transience.Historic)
				{
					// Historic sets both parameters to today, selecting end dates before today.
					// When combined with Future, it makes Future select start dates after today
					// rather than after tomorrow.
					commandParameters[startParameterName] = commandParameters[endParameterName] = DateTime.Today;
					criterion = string.Format(CultureInfo.InvariantCulture, "and	[{0}].[{1}] < {2}", endMapAlias, endDateColumnMap.Column.Name, endParameterName);
				}

				if ((leftHandSide.Builder.Transience & Query.Transience.Future) == Query.Transience.Future)
				{
					// If an earlier flag already produced a criterion, its first three characters
					// are stripped, or five when the fifth is a carriage return. It is then nested
					// as one branch of an or-group with the new condition, so the flags combine as
					// alternatives.
					if (criterion.Length > 0)
					{
						criterion = string.Format(CultureInfo.InvariantCulture, @"and
(
	(
	{0}
	)
	or
	(
		[{1}].[{2}] > {3}
	)
)", criterion.Remove(0, criterion[4] == '\r' ? 5 : 3).Replace(Environment.NewLine, Environment.NewLine + "\t\t"), startMapAlias, startDateColumnMap.Column.Name, startParameterName);
					}
					else
					{
						criterion = string.Format(CultureInfo.InvariantCulture, "and	[{0}].[{1}] > {2}", startMapAlias, startDateColumnMap.Column.Name, startParameterName);
					}
				}

				if ((leftHandSide.Builder.Transience & Query.Transience.Current) == Query.Transience.Current)
				{
					// Same nesting as for Future: the previous criterion becomes one alternative
					// and the current-date window becomes the other.
					if (criterion.Length > 0)
					{
						criterion = string.Format(CultureInfo.InvariantCulture, @"and
(
	(
	{0}
	)
	or
	(
		(
				[{1}].[{2}] is null
			or	[{1}].[{2}] < {3}
		)
		and
		(
				[{4}].[{5}] is null
			or	[{4}].[{5}] >= {6}
		)
	)
)", criterion.Remove(0, criterion[4] == '\r' ? 5 : 3).Replace(Environment.NewLine, Environment.NewLine + "\t\t"), startMapAlias, startDateColumnMap.Column.Name, startParameterName, endMapAlias, endDateColumnMap.Column.Name, endParameterName);
					}
					else
					{
						criterion = string.Format(CultureInfo.InvariantCulture, @"and
(
		[{0}].[{1}] is null
	or	[{0}].[{1}] < {2}
)
and
(
		[{3}].[{4}] is null
	or	[{3}].[{4}] >= {5}
)", startMapAlias, startDateColumnMap.Column.Name, startParameterName, endMapAlias, endDateColumnMap.Column.Name, endParameterName);
					}
				}

				// With no matching flag, the criterion stays empty and nothing is appended.
				if (criterion.Length > 0)
					where.AppendLine(criterion);
			}
		}

		/// <summary>
		/// Variation of BuildOrderByPart specific to select expressions
		/// </summary>
		private void BuildOrderByPart(Query.OrderExpression orderExpression, string criterionPath, Collection<string> joins, StringBuilder columns, StringBuilder where, Dictionary<string, object> commandParameters, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// A null order expression leaves where unchanged.
			if (orderExpression == null)
				return;

			Query.OrderExpression order = orderExpression;
			StringBuilder criterion = new StringBuilder();

			// level numbers the computed sort columns and advances only when a column has to be
			// added to columns, giving aliases such as t0_Name0 and t0_Name1.
			int level = 0;
			// Walks the chain through BaseExpression and inserts each term at the front, so the
			// final list runs from the innermost base expression to the outermost.
			while (order != null)
			{
				Query.CriterionExpression orderCriterion = (order.OrderByExpression as Query.CriterionExpression);

				if (orderCriterion != null)
				{
					// If the select list already contains [Name], the sort uses that column name
					// directly with upper-case ASC or DESC. Otherwise a computed column is added
					// and its alias is used.
					if (!string.IsNullOrEmpty(orderCriterion.Name)
						&& columns.ToString().Contains(string.Format("[{0}]", orderCriterion.Name)))
					{
						string expressionOrder = (order.Direction == Query.OrderDirection.Ascending ? "ASC" : "DESC");
						criterion.Insert(0, string.Format("[{0}] {1},\r\n\t", orderCriterion.Name, expressionOrder));
					}
					else
					{
						criterion.Insert(0, this.BuildOrderByPart(orderCriterion, order.Direction, where, joins, criterionPath, columns, level++, commandParameters, expressionTree) + ",\r\n\t");
					}
				}
				else
				{
					// Expressions that are neither criterion nor function expressions contribute
					// no sort term.
					Query.FunctionExpression functionCriterion = (order.OrderByExpression as Query.FunctionExpression);
					if (functionCriterion != null)
					{
						if (!string.IsNullOrEmpty(functionCriterion.Name)
							&& columns.ToString().Contains(string.Format("[{0}]", functionCriterion.Name)))
						{
							string expressionOrder = (order.Direction == Query.OrderDirection.Ascending ? "ASC" : "DESC");
							criterion.Insert(0, string.Format("[{0}] {1},\r\n\t", functionCriterion.Name, expressionOrder));
						}
						else
						{
							criterion.Insert(0, this.BuildOrderByPart(functionCriterion, order.Direction, where, joins, criterionPath, columns, level++, commandParameters, expressionTree) + ",\r\n\t");
						}
					}

				}

				order = order.BaseExpression as Query.OrderExpression;
			}

			// Each term ends with ",\r\n\t" (four characters), and the last term's separator is
			// trimmed. If no term was produced, no order by is appended.
			if (criterion.Length > 4)
			{
				criterion = criterion.Remove(criterion.Length - 4, 4);
				where.AppendFormat("order by\r\n\t{0}", criterion);
			}
		}

		private string BuildOrderByPart(Query.CriterionExpression expression, Query.OrderDirection direction, StringBuilder where, Collection<string> joins, string criterionPath, StringBuilder columns, int level, Dictionary<string, object> commandParameters, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			// A criterion without a resolved member can't be mapped to a column, so it is rejected
			// with its member name.
			if (expression.Member == null)
			{
				throw new Query.InvalidExpressionException("'{0}' is invalid: it is not a known member", expression.MemberName);
			}

			// Called before Helper.GetAlias, so the member's path is built into where, joins and
			// expressionTree ahead of the alias lookup.
			BuildCriterionPart(expression, criterionPath, where, joins, false, commandParameters, expressionTree);
			var tableSpaceStack = this.Session.Schema.FindMap(expression.Member.DeclaringEntity);

			string alias = Helper.GetAlias(ref criterionPath, expression, tableSpaceStack, expressionTree);
			string columnName = tableSpaceStack.FindColumnMap(expression.Member).Column.Name;
			// Example: alias t0, column Name and level 1 add "[t0].[Name] as t0_Name1," to
			// columns, and the method returns "t0_Name1 asc" for an ascending sort.
			columns.AppendFormat("\t[{0}].[{1}] as {0}_{1}{2},\r\n", alias, columnName, level);

			return string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2} {3}", alias, columnName, level, direction == Query.OrderDirection.Ascending ? "asc" : "desc");
		}

		private string BuildOrderByPart(Query.FunctionExpression expression, Query.OrderDirection direction, StringBuilder where, Collection<string> joins, string criterionPath, StringBuilder columns, int level, Dictionary<string, object> commandParameters, Dictionary<Query.Expression, Pair<string, Dictionary<Persistence.Schema.Map, string>>> expressionTree)
		{
			object parameterValue;
			string criterionPart;
			string parameter;

			if (expression.Operator.Operator == Query.ExpressionOperators.Count)
			{
				// The base expression is built first, producing the parameter text that the
				// operator cases below wrap.
				BuildCriterionPart(expression.BaseExpression, criterionPath, where, joins, null, null, false, commandParameters, out parameterValue, out criterionPart, out parameter, expressionTree);
			}
			else
			{
				BuildCriterionPart(expression.BaseExpression, criterionPath, where, joins, null, null, false, commandParameters, out parameterValue, out criterionPart, out parameter, expressionTree);
			}

			// Only Count, Extract, ExtractSingleValue and Truncate are handled; any other operator
			// throws InvalidExpressionException.
			switch (expression.Operator.Operator)
			{
				//Count is only supported when it has a single level external expression as it uses the group by logical operator.
				case Query.ExpressionOperators.Count:
					BuildCountCriterion(expression, criterionPath, null, null, where, joins, commandParameters, out parameter, out criterionPart, out parameterValue, expressionTree);
					break;
				case Query.ExpressionOperators.Extract:
					BuildExtractCriterion(expression, criterionPath, parameter, null, out parameter, out criterionPart, expressionTree);
					break;
				case Query.ExpressionOperators.ExtractSingleValue:
					Collection<string> iJoins = new Collection<string>();
					BuildExtractSingleValueCriterion(expression, joins, iJoins, parameter, out parameter);
					break;
				case Query.ExpressionOperators.Truncate:
					BuildTruncateCriterion(expression, null, parameter, out parameter, out parameterValue);
					break;
				default:
					throw new Query.InvalidExpressionException(Welrero.CommunicationCentre.Foundation.Properties.Resources.PersistenceProvider_ExpressionOperatorNotSupported, expression.Operator.Operator);
			}

			// The column alias uses the operator's name, e.g. Count at level 0 gives
			// Count_result0, and the returned term sorts by that alias.
			columns.AppendFormat("\t{0} as {1}_result{2},\r\n", parameter, expression.Operator.Operator, level);

			return string.Format(CultureInfo.InvariantCulture, "{0}_result{1} {2}", expression.Operator.Operator, level, direction == Query.OrderDirection.Ascending ? "asc" : "desc");
		}

		#endregion
	}
}
