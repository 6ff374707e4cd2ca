/*
 * Builds the SQL fragments for single criteria: the join path and aliases that reach a member, the
 * column and parameter name that stand for it, and the subqueries for the Count, Extract,
 * ExtractSingleValue and Truncate functions. The ObjectExpression overload recurses from the
 * builder outward, so each level's alias path is the parent path plus the member's alias or name.
 * It records every path and map alias in the shared expression tree dictionary, which the count
 * and fetch builders also read. BuildParameter then finds the table and column for the member,
 * through the relationship map for relational members or the column map otherwise, and converts
 * the compared value to the column's type. Count criteria become correlated count(1) subqueries on
 * the related table, filtered by a nested where part when the Count carries a predicate.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;
using InvalidExpressionException = Welrero.CommunicationCentre.Foundation.Query.InvalidExpressionException;
#endregion

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
	/// <summary>
	/// SQL implementation of <see cref="PersistenceProvider" />.
	/// </summary>
	public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable
	{
		/// <summary>
		/// Returns the alias path of the expression and adds a left join for each level below the
		/// builder. For example, Address reached from a builder whose path is Client gives
		/// Client_Address.
		/// </summary>
		private string BuildCriterionPart(
			ObjectExpression expression,
			String criterionPath,
			StringBuilder where,
			Collection<String> joins,
			Boolean orderIsReversed,
			Dictionary<String, Object> commandParameters,
			Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree)
		{
			if (expression.BaseExpression is ExpressionBuilder)
			{
				// Directly on the builder no join is needed: the path is the builder's path plus
				// the member's Alias, or its Name when it has no Alias.
				criterionPath = Helper.GetExpressionLeaf(expressionTree, expression.BaseExpression).First + "_" + (expression.Member.Alias ?? expression.Member.Name);
				criterionPath = Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First;
				return criterionPath;
			}

			// BaseExpression is ObjectExpression
			var expObj = expression.BaseExpression as ObjectExpression;

			// The base is built first, so the joins for outer levels exist before this level's
			// join is placed.
			criterionPath = BuildCriterionPart(expObj, criterionPath, where, joins, orderIsReversed, commandParameters, expressionTree);
			
			criterionPath = Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First;

			var selectExp = expression as SelectExpression;

			// check restrictions on SelectExpression
			if (selectExp != null && expression.BaseExpression is SelectExpression)
				throw new InvalidOperationException("A SelectExpression cannot be built on another SelectExpression.");

			SqlColumn parentColumn, childColumn;

			Map baseExpMap = this.Session.Schema.FindMap(expObj.Member.DeclaringEntity);

			Map map;
			BuildJoin(criterionPath, expObj, expression, where, orderIsReversed, commandParameters, joins, out parentColumn, out childColumn, out map, out criterionPath, expressionTree);

			// For a plain member, the path is rebuilt from the base's path and the member,
			// replacing the path that BuildJoin returned; a SelectExpression keeps BuildJoin's
			// path.
			if (selectExp == null)
			{
				criterionPath = Helper.GetExpressionLeaf(expressionTree, expObj).First + "_" + (expression.Member.Alias ?? expression.Member.Name);
			}

			Helper.GetExpressionLeaf(expressionTree, expression).First = criterionPath;
			// When the joined column lives on a table other than the map's, as an inherited column
			// does, the map for that table is used for the alias.
			if (!parentColumn.Table.Equals(map.Table))
			{
				map = MappingSchema.Current.FindMap(parentColumn.Table);
			}
			// create one beginning join if neccesary
			string parentAlias = Helper.GetAlias(ref criterionPath, expObj.BaseExpression as ObjectExpression, baseExpMap, expressionTree);
			string baseAlias = Helper.GetAlias(ref criterionPath, selectExp ?? expObj, map, expressionTree);
			// When the map has no alias yet, one is made from the base's path plus _this and
			// stored under the base's leaf, so later criteria on the same path reuse it.
			if (baseAlias == null)
			{
				Pair<String, Dictionary<Map, String>> expressionLeaf = Helper.GetExpressionLeaf(expressionTree, expObj);
				baseAlias = expressionLeaf.First + "_this";
				expressionLeaf.Second.Add(map, baseAlias);
			}

			// A left join keeps the outer rows whose related object is missing. Example: table
			// Address, alias Client_Address_this, columns Id and AddressId and parent alias Client
			// give left join [Address] [Client_Address_this] on [Client_Address_this].[Id] =
			// [Client].[AddressId].
			String join = String.Format(CultureInfo.InvariantCulture, "left join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", parentColumn.Table.Name, baseAlias, parentColumn.Name, parentAlias, childColumn.Name);
			// Exact duplicates are dropped. When another join already refers to the new alias, the
			// new join is inserted before it, so the alias is defined before it is used.
			if (!joins.Contains(join))
			{
				string presentJoin = joins.FirstOrDefault(s => s.Contains("[" + baseAlias + "]"));
				if (presentJoin == null)
					joins.Add(join);
				else
				{
					int index = joins.IndexOf(presentJoin);
					joins.Insert(index, join);
				}                	    
			}
			
			return criterionPath;
		}

		/// <summary>
		/// Hidden members cannot be used in criteria. The column comes from the relationship map
		/// for relational members and from the column map otherwise. The parameter name is
		/// parameterFormat filled with the alias and the column name, or null when no format is
		/// given.
		/// </summary>
		private void BuildParameter(
			String criterionPath,
			ObjectExpression expression,
			Object value,
			String parameterFormat,
			Dictionary<String, Object> commandParameters,
			out Object newValue,
			out String parameterName,
			out String criterionPart,
			Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree)
		{
			Member criterion = expression.Member;
			if (criterion.IsHidden)
			{
				throw new InvalidExpressionException("'{0}' is invalid: it is hidden", criterion.Name);
			}

			Table table;
			Column column;
			if (criterion.IsRelational)
			{
				BuildRelationalParameter(criterion, value, out newValue, out table, out column);
			}
			else
			{
				BuildObjectParameter(criterion, value, out newValue, out table, out column);
			}

			String alias = GetAlias(ref criterionPath, expression, table, expressionTree);
			parameterName = parameterFormat != null ? String.Format(CultureInfo.InvariantCulture, parameterFormat, alias, column.Name) : null;
			if (parameterName != null && typeof(IXPathNavigable).IsAssignableFrom(TypeHelper.GetMemberType(criterion.MemberInfo)))
			{
				// IXPathNavigable may have more than one criterion
				String currentParameterName = parameterName; // cannot use inside lambda directly, create local copy
				// Members whose type is IXPathNavigable get a numeric suffix that counts the
				// existing keys starting with the name, ignoring case. With none, the name ends in
				// 0; with two already present, it ends in 2.
				parameterName = currentParameterName + commandParameters.Keys.Count(p => p.StartsWith(currentParameterName, StringComparison.OrdinalIgnoreCase)).ToString();
			}
			
			// A string column compared with a Double is read as a number, with commas replaced by
			// dots before the cast, so stored text 3,5 compares as 3.5.
			if (column.ColumnType == DbType.String && value is Double)
			{
				criterionPart = String.Format(CultureInfo.InvariantCulture, "cast(replace([{0}].[{1}], ',', '.') as float)", alias, column.Name);
				return;
			}
			criterionPart = String.Format(CultureInfo.InvariantCulture, "[{0}].[{1}]", alias, column.Name);
		}

	    private String GetAlias(ref String criterionPath, ObjectExpression expression, Table table, Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree )
		{
			Map map = this.Session.Schema.FindMap(table);
			return Helper.GetAlias(ref criterionPath, expression, map, expressionTree);
	    }

		/// <summary>
		/// Finds the table and column on the member's side of its relationship. Without a direct
		/// Relationship, the map links through a ParentRelationship and a ChildRelationship, and
		/// the child table and child column of the one on the member's side are used. newValue
		/// stays the given value unless the steps below replace it.
		/// </summary>
		private void BuildRelationalParameter(Member criterion, Object value, out Object newValue, out Table table, out Column column)
		{
			newValue = value;

			var value2 = value as BusinessObject;
			var valueExpression = value as Expression;

			var relationshipMap = this.Session.Schema.FindRelationshipMapByObjectRelationship(criterion.EntityRelationship.Name);
			if (relationshipMap == null)
				throw new PersistenceException("Missing required RelationshipMap for '{0}'", criterion.EntityRelationship.Name);

			if (relationshipMap.Relationship == null)
			{
				var relationshipMapData = criterion.IsParentSide ? 
					relationshipMap.ParentRelationship :
					relationshipMap.ChildRelationship;
				table = relationshipMapData.Child;
				column = criterion.IsParentSide ? 
					relationshipMap.ParentRelationship.ColumnJoin.ChildColumn :
					relationshipMap.ChildRelationship.ColumnJoin.ChildColumn;
			}
			else
			{
				var relationship = relationshipMap.Relationship;
				table = criterion.IsParentSide ? relationship.Parent : relationship.Child;
				column = criterion.IsParentSide ? relationship.ColumnJoin.ParentColumn : relationship.ColumnJoin.ChildColumn;
			}

			// The column on the other side of the link is looked up as an inherited column map of
			// the linked member's entity. When there is one, its member is used to turn a compared
			// business object into a key value.
			Column overrideColumn;
			if (relationshipMap.Relationship == null)
			{
				overrideColumn = criterion.IsParentSide
					? relationshipMap.ChildRelationship.ColumnJoin.ParentColumn
					: relationshipMap.ParentRelationship.ColumnJoin.ParentColumn;
			}
			else
			{
				overrideColumn = criterion.IsParentSide 
					? relationshipMap.Relationship.ColumnJoin.ChildColumn 
					: relationshipMap.Relationship.ColumnJoin.ParentColumn;
			}

			Map map = this.Session.Schema.FindMap(criterion.LinkedMember.DeclaringEntity);
			if (map == null)
			{
				throw new PersistenceException("Missing required Map for '{0}'", criterion.LinkedMember.DeclaringEntity.EntityType.FullName);
			}

			ColumnMap overrideColumnMap = map.GetInheritedColumnMapForColumn(overrideColumn);
			if (overrideColumnMap != null)
			{
				Member baseCriterion = overrideColumnMap.Member;
				if (value != null)
				{
					var value4 = value as RelationExpression;

					if (value4 != null)
					{
						if (value4.Operator.Operator == ExpressionOperators.IsNotNull || value4.Operator.Operator == ExpressionOperators.IsNull)
						{
							newValue = null;
						}
						else
						{
							newValue = value4.RightHandSide.GetValue(null, this.Session);
						}
					}

					if (valueExpression != null)
					{
						newValue = null;
						return;
					}

					// A business object given as the value is replaced by the value of that
					// member, converted to the column's type, so the criterion compares keys and
					// not objects.
					if (value2 != null)
					{
						newValue = baseCriterion.MemberInfo.GetValue(value2).Transform(
							column.ColumnType,
							baseCriterion.ConvertToLocalTime
								? ConversionOptions.ConvertDateTimeToLocalRepresentation
								: ConversionOptions.None);
					}
				}
			}
		}

		/// <summary>
		/// Plain members need a map for their declaring entity and a column map for the member, or
		/// a PersistenceException is thrown. The value is converted to that column's type, and date
		/// values are shifted to local representation when the member asks for it.
		/// </summary>
		private void BuildObjectParameter(Member criterion, Object value, out Object newValue, out Table table, out Column column)
		{
			Map map = this.Session.Schema.FindMap(criterion.DeclaringEntity);
			if (map == null)
			{
				throw new PersistenceException("Missing required Map for '{0}'", criterion.DeclaringEntity.EntityType.AssemblyQualifiedName);
			}

			ColumnMap columnMap = map.FindColumnMap(criterion);
			if (columnMap == null)
			{
				throw new PersistenceException("Missing required ColumnMap for '{0}'", criterion.Name);
			}

			table = map.Table;
			column = columnMap.Column;
			newValue = value.Transform(
				columnMap.Column.ColumnType,
				criterion.ConvertToLocalTime ? ConversionOptions.ConvertDateTimeToLocalRepresentation : ConversionOptions.None);
		}

		/// <summary>
		/// All outputs start as the inputs or as null and are overwritten by the chosen case.
		/// Unsupported operators throw InvalidExpressionException.
		/// </summary>
		private String BuildCriterionPart(
			FunctionExpression expression,
			String criterionPath,
			StringBuilder where,
			Collection<String> joins,
			Object value,
			String parameterFormat,
			Boolean orderIsReversed,
			Dictionary<String, Object> commandParameters,
			out Object newValue,
			out String parameterName,
			out String criterionPart,
			Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree)
		{
			newValue = value;
			parameterName = null;
			criterionPart = null;
			var sqlKeepAlive = new Collection<String>();
			String outPath = criterionPath;
			switch (expression.Operator.Operator)
			{
					// Count
				case ExpressionOperators.Count:
					BuildCountCriterion(expression, criterionPath, parameterFormat, value, where,
						joins, commandParameters, out criterionPart, out parameterName, out value, expressionTree);
					break;

					// Extract
				case ExpressionOperators.Extract:
					// Extract works only on a CriterionExpression. When that criterion hangs off
					// another object rather than off the builder, the path to that object is built
					// first, with no parameter format, so no parameter name is produced there.
					var criterionExpression = expression.BaseExpression as CriterionExpression;
					if (criterionExpression == null)
					{
						throw new NotSupportedException("SQL query cannot be built: base expression for Extract operator is not a CriterionExpression.");
					}

					if (criterionExpression.BaseExpression != expression.Builder)
					{
						outPath = BuildCriterionPart(criterionExpression.BaseExpression as ObjectExpression, outPath, where, joins, value, null, orderIsReversed,
							commandParameters, out newValue, out parameterName, out criterionPart, expressionTree);
					}

					BuildExtractCriterion(expression, outPath, criterionPart, parameterFormat, out criterionPart, out parameterName,
						expressionTree);
					break;

					// Extract on children of relationMember (Client.ClientServices.Max(cs => cs.ClientServiceId))
				case ExpressionOperators.ExtractSingleValue:
					// The base's joins go into a separate list. BuildExtractSingleValueCriterion
					// then receives that list together with the main join list and the base's
					// column text.
					outPath = BuildCriterionPart(expression.BaseExpression as ObjectExpression, outPath, where,
						sqlKeepAlive, value, parameterFormat, orderIsReversed, commandParameters, out newValue, out parameterName, out criterionPart, expressionTree);
					BuildExtractSingleValueCriterion(expression, joins, sqlKeepAlive, criterionPart, out criterionPart);
					break;

					// TRUNCATE
				case ExpressionOperators.Truncate:
					// Truncate builds the column text of its base first. BuildTruncateCriterion
					// then wraps that text and may replace the compared value.
					outPath = BuildCriterionPart(expression.BaseExpression, outPath, where, joins, value, parameterFormat, orderIsReversed, commandParameters, out newValue,
						out parameterName, out criterionPart, expressionTree);
					BuildTruncateCriterion(expression, value, criterionPart, out criterionPart, out newValue);
					break;
				default:
					throw new InvalidExpressionException("Query operator '{0}' is unsupported for non-local queries", expression.Operator.Operator);
			}

			return outPath;
		}

		/// <summary>
		/// A Count over another function counts the rows of that function's subquery. A Count over
		/// a member needs a CriterionExpression and a relationship map: a direct relationship is
		/// counted through BuildCountCriterionOnRelation, any other link through
		/// BuildCountCriterionOnAssociation.
		/// </summary>
		private void BuildCountCriterion(FunctionExpression expression, String criterionPath, String parameterFormat, Object value,
			StringBuilder where, Collection<String> joins, Dictionary<String, Object> commandParameters,
			out String criterionPart, out String parameterName, out Object newValue, Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree)
		{
			newValue = value;

			// child query
			if (expression.BaseExpression is FunctionExpression)
			{
				BuildCountCriterionOnExtract(expression, criterionPath, parameterFormat, value, where, joins, commandParameters,
					out criterionPart, out parameterName, out newValue, expressionTree);
				return;
			}

			var criterionExpression = expression.BaseExpression as CriterionExpression;
			if (criterionExpression == null)
			{
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, Resources.Unsupported, "Count", "BaseExpression", expression.BaseExpression.GetType().Name), "expression");
			}
			BuildCriterionPart(criterionExpression, criterionPath, where, joins, false,commandParameters, expressionTree);

			var relationshipMap = Session.Schema.FindRelationshipMap(criterionExpression.Member);
			if (relationshipMap.Relationship != null)
			{
				BuildCountCriterionOnRelation(criterionExpression, relationshipMap, criterionPath, joins, parameterFormat, commandParameters, out criterionPart, out parameterName, expressionTree, expression);
				return;
			}

			BuildCountCriterionOnAssociation(criterionExpression, relationshipMap, criterionPath, joins, parameterFormat, out criterionPart,
				out parameterName, expressionTree);
		}

		/// <summary>
		/// Takes the inner subquery text from its tab-from line onward and puts select count(1) in
		/// front of it, so the inner columns are replaced by a count. Inner text without that line
		/// makes Substring throw. The parameter name gains _Count.
		/// </summary>
		private void BuildCountCriterionOnExtract(FunctionExpression expression, String criterionPath, String parameterFormat, Object value,
												  StringBuilder where, Collection<String> joins, Dictionary<String, Object> commandParameters,
												  out String criterionPart, out String parameterName, out Object newValue,
												  Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree)
		{
			String innerExpression;
			BuildCriterionPart(expression.BaseExpression, criterionPath, where, joins, value, parameterFormat, false,
				commandParameters, out newValue, out parameterName, out innerExpression, expressionTree);
			criterionPart =
				String.Format(CultureInfo.InvariantCulture, @"(
					select
						count(1)
				{0}", innerExpression.Substring(innerExpression.IndexOf("\tfrom\r\n", StringComparison.Ordinal)));
			parameterName = parameterName + "_Count";
		}

	    /// <summary>
	    /// Builds a correlated subquery that counts the related rows of each outer row. The parent
	    /// and child columns are swapped when the member sits on the child side of the
	    /// relationship.
	    /// </summary>
	    private void BuildCountCriterionOnRelation(CriterionExpression criterionExpression, RelationshipMap relationshipMap, String criterionPath, Collection<String> joins, String parameterFormat, Dictionary<String, Object> commandParameters, out String criterionPart, out String parameterName, Dictionary<Expression, Pair<String, Dictionary<Map, String>>> expressionTree, Expression originalExpression)
		{
			// where params
			Column parentColumn = criterionExpression.Member.IsParentSide ? relationshipMap.Relationship.ColumnJoin.ParentColumn : relationshipMap.Relationship.ColumnJoin.ChildColumn;
			Column childColumn = criterionExpression.Member.IsParentSide ? relationshipMap.Relationship.ColumnJoin.ChildColumn : relationshipMap.Relationship.ColumnJoin.ParentColumn;

			Entity parentEntity = (criterionExpression.BaseExpression as ObjectExpression).Entity;
            Map parentMap = this.Session.Schema.FindMap(parentEntity);

            // An expression already in the tree keeps its path; otherwise the member name is
            // appended and the new path is registered.
            if (expressionTree.Keys.Any(k => object.Equals(k, criterionExpression)))
            {
                criterionPath = Helper.GetExpressionLeaf(expressionTree, criterionExpression).First;
            }
            else
            {
                criterionPath += "_" + criterionExpression.MemberName;
                criterionPath = Helper.UpdateExpressionTree(expressionTree, criterionExpression, criterionPath).First;
            }

			Dictionary<Map, String> parentLeaf = null;

			if (!(criterionExpression.BaseExpression is ExpressionBuilder))
				parentLeaf = Helper.GetExpressionLeaf(expressionTree, criterionExpression.BaseExpression).Second;
			// When the base gave no parent aliases, as when it is the builder, they come from the
			// builder's leaf if the path equals the parent table name, and otherwise from the
			// first tree entry with the same path.
			if (parentLeaf == null)
			{
                if (criterionPath == parentMap.Table.Name)
                    parentLeaf = Helper.GetExpressionLeaf(expressionTree, criterionExpression.Builder).Second;
                else
				    parentLeaf = expressionTree.FirstOrDefault(k => k.Value.First == criterionPath).Value.Second;
			}

			String keepCriterionPath = criterionPath;
			criterionPath = Helper.GetExpressionLeaf(expressionTree, criterionExpression.Builder).First;

			Map sourceMap = this.Session.Schema.FindMap(criterionExpression.Member.DeclaringEntity);
			Map linkMap = this.Session.Schema.FindMap(criterionExpression.Member.LinkedMember.DeclaringEntity);

			// A member declared on an entity other than the parent is inherited, so joins up the
			// inheritance chain are added first, and the parent leaf is read again afterwards.
			if (criterionExpression.Member.DeclaringEntity != parentEntity)
			{
				// Inheritance
				BuildInheritanceJoins(criterionExpression, joins, parentEntity, parentMap, parentLeaf, expressionTree);
			}
		    criterionPath = keepCriterionPath;
			Dictionary<Map, String> linkLeaf = Helper.GetExpressionLeaf(expressionTree, criterionExpression).Second;
            parentLeaf = Helper.GetExpressionLeaf(expressionTree, criterionExpression.BaseExpression).Second; // BuildInheritanceJoins changes expressionLeaf.Second
			String linkAlias;
			// The linked table's alias is reused when it is known; otherwise path plus _this is
			// added to this expression's leaf.
			if (linkLeaf.ContainsKey(linkMap))
				linkAlias = linkLeaf[linkMap];
			else
			{
				linkAlias = criterionPath + "_this";
				linkLeaf.Add(linkMap, linkAlias);
			}

			FunctionExpression pattern = originalExpression as FunctionExpression;

			// check if there is criterion on the count: client.Services.Count(s => s.ActorId == 21)
			if (pattern.Arguments != null && pattern.Arguments.Count > 0)
			{
				// yes there is, schedule Expression and build it as another query
				var sql = new StringBuilder();
				criterionPart = String.Empty;

				// The predicate applies to the elements of a relational member. The base must
				// therefore be an ObjectExpression over a relational member with a relationship
				// map, and each check below throws InvalidExpressionException when it fails.
				ObjectExpression subExpression = pattern.BaseExpression as ObjectExpression;
				Expression element = pattern.Arguments[0] as Expression;
				if (subExpression == null)
				{
					throw new InvalidExpressionException("Count expression is invalid: it must build on an ObjectExpression");
				}
				if (!subExpression.Member.IsRelational)
				{
					throw new InvalidExpressionException("Count expression is invalid: the ObjectExpression it builds on must reference a relational member");
				}
				relationshipMap = Session.Schema.FindRelationshipMapByObjectRelationship(subExpression.Member.EntityRelationship.Name);
				if (relationshipMap == null)
				{
					throw new InvalidExpressionException("Count expression is invalid: the RelationshipMap for '{0}' is missing", subExpression.Member.EntityRelationship.Name);
				}

				// The predicate's query type is set to the linked member's declaring type unless
				// it already is that type or a subtype. The predicate borrows the outer builder's
				// session when it has none.
				if (!subExpression.Member.LinkedMember.DeclaringType.IsAssignableFrom(element.Builder.QueryType))
				{
					element.Builder.QueryType = subExpression.Member.LinkedMember.DeclaringType;
				}

				if (element.Builder.Session == null)
				{
					element.Builder.Session = subExpression.Builder.Session;
				}
				parentEntity = Session.Schema.EntitySchema.FindEntity(element.Builder.QueryType);
				var parentEntityMap = Session.Schema.FindMap(parentEntity);

				if (parentEntityMap == null)
				{
					throw new PersistenceException(Properties.Resources.NoMapForType, element.Builder.QueryType.AssemblyQualifiedName);
				}

				// The related member, the predicate and its builder share one map-to-alias
				// dictionary under the same path, with the element's map aliased as path plus
				// _this. Their where part and joins therefore resolve to the subquery's aliases.
				var tuple = Helper.UpdateExpressionTree(expressionTree, subExpression, criterionPath);
				var leafMaps = tuple.Second;
				
				if ( ! leafMaps.ContainsKey(parentEntityMap) )
					leafMaps.Add(parentEntityMap, criterionPath + "_this");

				criterionPath = tuple.First;

				var fetchJoins = new Collection<String>();
				var whereBuilder = new StringBuilder("		where" + Environment.NewLine + "	");
				var elementLeaf = Helper.UpdateExpressionTree(expressionTree, element, criterionPath);
				criterionPath = elementLeaf.First;
				elementLeaf.Second = leafMaps;  // update expressionLeaf element.Builder.QueryType with new surrogate map
				if ( ! expressionTree.Keys.Any(k => object.Equals(k, element.Builder)) )
					Helper.UpdateExpressionTree(expressionTree, element.Builder, criterionPath).Second = elementLeaf.Second; // add new expressionLeaf for element.Builder too

				// The fetch joins for the element's type and its where part are built into their
				// own collections, so they stay inside the subquery and out of the outer query.
				CreateFetchCommandFromType(parentEntityMap, criterionPath, new StringBuilder(), fetchJoins, expressionTree);
				if (element != null)
				{
					BuildWherePart(element, criterionPath, whereBuilder, commandParameters, fetchJoins, expressionTree);
					ExpandWhereForTransience(element, whereBuilder, commandParameters, expressionTree);
				}
				BuildExistsPart(originalExpression, sql, criterionPart, subExpression, relationshipMap, fetchJoins, whereBuilder, expressionTree);

				// The subquery counts the rows of the child table, under linkAlias, that pass the
				// predicate and whose child column equals the outer row's parent column, reached
				// through the parent's alias for the declaring map.
				criterionPart = String.Format(CultureInfo.InvariantCulture, @"(
	select
		count(1)
	from
		[{0}] [{1}]
{2}
{3}
	and [{1}].[{4}] = [{5}].[{6}]
)", childColumn.Table.Name, linkAlias, String.Join(Environment.NewLine, fetchJoins.ToArray()), whereBuilder, childColumn.Name, parentLeaf[sourceMap], parentColumn.Name);
			}
			else
			{
				// Without a predicate the alias gains _Count. Example: child table Service, child
				// column ClientId, link alias Client_Services_this, parent alias Client and parent
				// column Id give (select count(1) from [Service] [Client_Services_this_Count]
				// where [Client_Services_this_Count].[ClientId] = [Client].[Id]).
				criterionPart =
				String.Format(CultureInfo.InvariantCulture, @"(
	select
		count(1)
	from
		[{0}] [{1}]
	where
		[{1}].[{2}] = [{3}].[{4}]
)", childColumn.Table.Name, linkAlias + "_Count", childColumn.Name, parentLeaf[sourceMap], parentColumn.Name);
			}
			// The name is formatted from the link alias and Count, and double underscores are
			// collapsed to one. The path rewrite in PrepareCommand, which turns a double
			// underscore after a letter or digit into a dot, then finds none in this name.
			parameterName = parameterFormat != null ? String.Format( CultureInfo.InvariantCulture, parameterFormat, linkAlias, "Count").Replace("__", "_") : null;
	    }
	}
}
