/*
 * Supports the SQL persistence provider in three ways. It turns query operators into WHERE-clause
 * fragments and fills them in. It reads schema metadata from data readers into a RelationalSchema:
 * tables, columns, primary keys and relationships. It builds JOIN text and a type column for
 * mapped entities. ReadTables has to run before the other Read methods, because they find tables
 * by name with FindTable. The callers own and pass in the shared state: an expression tree that
 * maps each Expression to a criterion path plus a per-Map alias dictionary, a joins collection,
 * and the column and where builders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql;
using Welrero.CommunicationCentre.Foundation.Query;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using InvalidExpressionException = Welrero.CommunicationCentre.Foundation.Query.InvalidExpressionException;
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable ConvertToLocalFunction

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    /// <summary>
    /// Implements a persistence provider for a SQL (2000, 2005) database.
    /// </summary>
    public partial class SqlPersistenceProvider : Common.PersistenceProvider, IDisposable
    {
        private partial class Helper
        {
            /// <summary>
            /// Returns a composite format string for one operator: {0} is the column or criterion,
            /// {1} the value or parameter, and {2} the upper bound for range operators. Each
            /// fragment starts with its own connective and ends with a newline, so fragments can
            /// simply be appended one after another.
            /// </summary>
            internal static string GetWhereFormat(ExpressionOperators op, params object[] args)
            {
                switch (op)
                {
                    // args[0] must be a bool that selects inclusive bounds; true gives >= and <=,
                    // false gives strict comparisons.
                    case ExpressionOperators.Between:
                        return (bool)args[0]
                            ? "and	{0} >= {1}" + Environment.NewLine + "and	{0} <= {2}" + Environment.NewLine
                            : "and	{0} > {1}" + Environment.NewLine + "and	{0} < {2}" + Environment.NewLine;
                    // The value ({1}) is passed first to dbo.Match, and the fragment keeps the
                    // rows where its result is not 1.
                    case ExpressionOperators.DoesNotMatch:
                        return "and	dbo.Match({1}, {0}) <> 1" + Environment.NewLine;
                    // Here the roles are reversed: {1} goes on the left of "in", and {0} is placed
                    // on its own line as the set to search.
                    case ExpressionOperators.Exists:
                        return "and	{1} in" + Environment.NewLine + "	{0}" + Environment.NewLine;
                    case ExpressionOperators.GreaterThan:
                        return "and	{0} > {1}" + Environment.NewLine;
                    case ExpressionOperators.GreaterThanOrEqual:
                        return "and	{0} >= {1}" + Environment.NewLine;
                    case ExpressionOperators.In:
                        return "and	{0} in ({1})" + Environment.NewLine;
                    case ExpressionOperators.Is:
                        return "and	{0} = {1}" + Environment.NewLine;
                    case ExpressionOperators.IsNot:
                        return "and	{0} <> {1}" + Environment.NewLine;
                    case ExpressionOperators.IsNotNull:
                        return "and	{0} is not null" + Environment.NewLine;
                    case ExpressionOperators.IsNull:
                        return "and	{0} is null" + Environment.NewLine;
                    case ExpressionOperators.LessThan:
                        return "and	{0} < {1}" + Environment.NewLine;
                    case ExpressionOperators.LessThanOrEqual:
                        return "and	{0} <= {1}" + Environment.NewLine;
                    // The Latin1_General_CI_AI collation makes the pattern match ignore case and
                    // accents, whatever collation the column has.
                    case ExpressionOperators.Like:
                        return "and	{0} like {1}  COLLATE Latin1_General_CI_AI" + Environment.NewLine;
                    case ExpressionOperators.NotLike:
                        return "and	{0} not like {1}  COLLATE Latin1_General_CI_AI" + Environment.NewLine;
                    case ExpressionOperators.Matches:
                        return "and	dbo.Match({1}, {0}) = 1" + Environment.NewLine;
                    // This is the complement of Between with the same flag: when inclusive (true),
                    // the endpoints count as inside, so only strictly smaller or larger values
                    // match. The two tests are wrapped in parentheses so that the "or" does not
                    // escape into the surrounding "and" chain.
                    case ExpressionOperators.NotBetween:
                        return (bool)args[0]
                            ? "and	({0} < {1}" + Environment.NewLine + "or	{0} > {2})" + Environment.NewLine
                            : "and	({0} <= {1}" + Environment.NewLine + "or	{0} >= {2})" + Environment.NewLine;
                    case ExpressionOperators.NotIn:
                        return "and	{0} not in ({1})" + Environment.NewLine;
                    // Any operator without a template, such as the logical operators, ends up
                    // here.
                    default:
                        throw new InvalidExpressionException("Query operator '{0}' is unsupported for non-local queries", op);
                }
            }

            /// <summary>
            /// Each row's third field (ordinal 2) is taken as a table name, and a new Table is
            /// added for it; duplicate rows would add duplicate tables.
            /// </summary>
            internal static void ReadTables(RelationalSchema schema, DbDataReader reader)
            {
                while (reader.Read())
                {
                    // The table is created with only its name; ReadColumns and the key readers
                    // fill it in later.
                    var table = new Table(reader.GetString(2));
                    schema.Tables.Add(table);
                }
            }

            /// <summary>
            /// Uses ordinals 2 (table name), 3 (column name), 6 (nullable flag) and 7 (type name)
            /// of each row.
            /// </summary>
            internal static void ReadColumns(RelationalSchema schema, DbDataReader reader)
            {
                Table table = null;
                while (reader.Read())
                {
                    var tableName = reader.GetString(2);
                    // Consecutive rows for the same table reuse the Table found last, so rows
                    // grouped by table need one FindTable lookup per table.
                    if (table == null || table.Name != tableName) table = schema.FindTable(tableName);

                    try
                    {
                        SqlDbType dataType;
                        // Type names without a matching SqlDbType member are mapped by hand. For
                        // example, "numeric" becomes Decimal and "sql_variant" becomes Variant.
                        switch (reader.GetString(7))
                        {
                            case "numeric":
                                dataType = SqlDbType.Decimal;
                                break;
                            case "sql_variant":
                                dataType = SqlDbType.Variant;
                                break;
                            default:
                                // The parse ignores case, so a value like "nvarchar" resolves to
                                // SqlDbType.NVarChar; an unknown name throws ArgumentException.
                                dataType = (SqlDbType)Enum.Parse(typeof(SqlDbType), reader.GetString(7), true);
                                break;
                        }

                        // A column is nullable only when ordinal 6 equals "YES", ignoring case;
                        // any other value makes it non-nullable.
                        var column = new Schema.SqlColumn(table, reader.GetString(3), dataType, string.Equals(reader.GetString(6), "YES", StringComparison.OrdinalIgnoreCase));
                        table.Columns.Add(column);
                    }
                    catch (ArgumentException)
                    {
                        // The parse failure is rethrown with the column, table and raw type name
                        // so the failing schema entry can be identified.
                        throw new ArgumentException("The column '" + reader.GetString(3) + "' within the table '" + tableName + "' has an invalid SqlDbType: " + reader.GetString(7));
                    }
                }
            }

            /// <summary>
            /// Table names come from ordinal 6 and column names from ordinal 9.
            /// </summary>
            internal static void ReadPrimaryKeys(RelationalSchema schema, DbDataReader reader)
            {
                Table table = null;
                while (reader.Read())
                {
                    var tableName = reader.GetString(6);
                    if (table == null || table.Name != tableName) table = schema.FindTable(tableName);

                    var columnName = reader.GetString(9);
                    var tableColumn = table.FindColumn(columnName);

                    // Each row replaces PrimaryKey, so the table keeps the column from its last
                    // row.
                    table.PrimaryKey = tableColumn;
                }
            }

            /// <summary>
            /// Each row gives a relationship name (ordinal 2), parent table (5), parent column (6),
            /// child table (13) and child column (14). Both tables must already be in the schema.
            /// </summary>
            internal static void ReadForeignKeys(RelationalSchema schema, DbDataReader reader)
            {
                Table table = null;
                while (reader.Read())
                {
                    var childTableName = reader.GetString(13);
                    // The child table is cached across consecutive rows in the same way as in
                    // ReadColumns.
                    if (table == null || table.Name != childTableName) table = schema.FindTable(childTableName);

                    var parentTableName = reader.GetString(5);
                    var parentTable = schema.FindTable(parentTableName);

                    var relationshipName = reader.GetString(2);
                    // A relationship that already exists under this name is reused, and the
                    // ColumnJoin built below is then not used.
                    var relationship = schema.FindRelationship(relationshipName);

                    var fkColumnName = reader.GetString(14);
                    var fkColumn = table.FindColumn(fkColumnName);

                    var pkColumnName = reader.GetString(6);
                    var pkColumn = parentTable.FindColumn(pkColumnName);

                    var columnJoin = new ColumnJoin(fkColumn, pkColumn);

                    // A new relationship is ordered as name, child (the table holding the foreign
                    // key), parent, then the column join.
                    if (relationship == null)
                    {
                        relationship = new Relationship(relationshipName, table, parentTable, columnJoin);
                    }
                    // The Contains check keeps a relationship from being added twice when rows
                    // repeat it.
                    if (!schema.Relationships.Contains(relationship)) schema.Relationships.Add(relationship);
                }
            }

            
            /// <summary>
            /// Returns the tree entry for the expression, creating one on first use. A new entry
            /// holds the criterion path and an empty Map-to-alias dictionary for callers to fill.
            /// </summary>
            internal static Pair<string, Dictionary<Map, string>> UpdateExpressionTree(Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree, Expression expression, string criterionPath)
            {
                var result = GetExpressionLeaf(expressionTree, expression);

                // Existing entries are returned unchanged, so a second call with a different path
                // keeps the first path.
                if (result != null) return result;
                
                // Two select expressions over the same base expression must not share a path,
                // since the path is later used to look up aliases.
                if(expression is SelectExpression se)
                {
                    int selectPart = 1;
                    string originalCriterionPath = criterionPath;

                    // Suffixes are tried in order until none clashes. For example, "Orders" is
                    // taken, so "Orders_1" is tried; if that is taken too, "Orders_2" is used,
                    // always built from the original path.
                    while (expressionTree.Any(k => k.Key is SelectExpression && k.Value.First == criterionPath && se.BaseExpression.Equals(k.Key.BaseExpression)))
                    {
                        criterionPath = originalCriterionPath + "_" + (selectPart++);
                    }
                }
                
                // The Equals-based search in GetExpressionLeaf found no entry, so the key is added
                // here; a key equal only by reference-insensitive Equals would still have been
                // found above.
                result = new Pair<string, Dictionary<Map, string>>(criterionPath, new Dictionary<Map, string>());
                expressionTree.Add(expression, result);
                
                return result;
            }
            
            /// <summary>
            /// Appends the LEFT JOIN text that lets a select expression reach the rows on the other
            /// side of a relationship; criterionPart is the already-aliased column on this side.
            /// </summary>
            internal static void BuildSelectPart(SelectExpression expression, Collection<string> joins, string criterionPart, ObjectExpression baseExpression, RelationshipMap relationshipMap, Map map, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
            {
                // A direct Relationship means a one-to-many link. Otherwise the map links through
                // an association table, described by ParentRelationship and ChildRelationship.
                var isOneToMany = relationshipMap.Relationship != null;
                if (isOneToMany)
                {
                    var foreignTable = baseExpression.Member.IsParentSide ? relationshipMap.Relationship.Child : relationshipMap.Relationship.Parent;
                    var foreignColumn = baseExpression.Member.IsParentSide ? relationshipMap.Relationship.ColumnJoin.ChildColumn : relationshipMap.Relationship.ColumnJoin.ParentColumn;
                    var foreignMap = map;
                    //if the relationship table has a different map then we got to find it
                    if (!map.Table.Equals(foreignTable)) foreignMap = MappingSchema.Current.FindMap(foreignTable);

                    // The alias comes from the element expression's entry for the foreign map, or
                    // else from this select expression's entry for map. Both tree entries must
                    // already exist, or the lookup throws.
                    var tableAlias = GetExpressionLeaf(expressionTree, expression.ElementExpression).Second.FirstOrDefault(k => k.Key == foreignMap).Value  ?? GetExpressionLeaf(expressionTree, expression).Second[map];

                    var join = string.Format(CultureInfo.InvariantCulture, "left join [{0}] [{1}] on [{1}].[{2}] = {3}", foreignTable.Name, tableAlias, foreignColumn.Name, criterionPart);
                    if (!joins.Contains(join))
                    {
                        // If another join already mentions this alias, the new join is inserted
                        // before it, so the alias is defined before any join that refers to it.
                        var similarJoin = joins.FirstOrDefault(j => j.Contains("[" + tableAlias + "]"));

                        if (similarJoin != null)
                        {
                            joins.Insert(joins.IndexOf(similarJoin), join);
                        }
                        else
                        {
                            joins.Add(join);
                        }
                    }
                }
                else
                {
                    // Which relationship counts as the source and which as the target depends on
                    // the side of the member, so navigation works in both directions.
                    var sourceRelationship = baseExpression.Member.IsParentSide ? relationshipMap.ParentRelationship : relationshipMap.ChildRelationship;
                    var targetRelationship = baseExpression.Member.IsParentSide ? relationshipMap.ChildRelationship : relationshipMap.ParentRelationship;

                    var associationTable = sourceRelationship.Parent;
                    var foreignTable = targetRelationship.Child;

                    var foreignMap = map;

                    var tableAlias = GetExpressionLeaf(expressionTree, expression.ElementExpression).Second.FirstOrDefault(k => k.Key == foreignMap).Value ?? GetExpressionLeaf(expressionTree, expression).Second[map];

                    // The association table gets the alias plus "_association". For example, with
                    // alias t2 it becomes [t2_association], joined on its source parent column =
                    // criterionPart.
                    var join = string.Format(CultureInfo.InvariantCulture, "left join [{0}] [{1}_association] on [{1}_association].[{2}] = {3}", associationTable.Name, tableAlias, sourceRelationship.ColumnJoin.ParentColumn.Name, criterionPart);
                    if (!joins.Contains(join)) joins.Add(join);

                    // The target table is then joined through the association row: its target
                    // child column must equal the association's target parent column.
                    join = string.Format(CultureInfo.InvariantCulture, "left join [{0}] [{1}] on [{1}].[{2}] = [{1}_association].[{3}]", foreignTable.Name, tableAlias, targetRelationship.ColumnJoin.ChildColumn.Name, targetRelationship.ColumnJoin.ParentColumn.Name);
                    if (!joins.Contains(join)) joins.Add(join);
                }
            }

            /// <summary>
            /// Appends one condition to where. Most operators are filled with the caller's args,
            /// but In/NotIn build their list from parameterNames and criterionPart instead.
            /// </summary>
            internal static void BuildWhere(ExpressionOperators theOperator, bool rightHandSideIsValueExpression, StringBuilder where, object value, string[] parameterNames, object[] args, string criterionPart)
            {
                switch (theOperator)
                {
                    // For range operators, value is an IComparable array whose third item is the
                    // inclusive flag; args supplies {0}..{2}.
                    case ExpressionOperators.Between:
                    case ExpressionOperators.NotBetween:
                        where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(theOperator, (bool)((IComparable[])value)[2]), args);
                        break;
                    // A null entry in parameterNames marks a null value in the list. Such a value
                    // cannot match through "in", so it is handled with an explicit null test.
                    case ExpressionOperators.In:
                    case ExpressionOperators.NotIn:
                        var valuesInQuery = new StringBuilder();
                        var nullCheckNeeded = false;
                        // Builds ", @a, @b". The leading ", " is cut off below, so a length above
                        // 2 means at least one name was appended.
                        foreach (var valueParameterName in parameterNames)
                        {
                            if (valueParameterName != null)
                                valuesInQuery.AppendFormat(", {0}", valueParameterName);
                            else
                                nullCheckNeeded = true;
                        }

                        if (valuesInQuery.Length > 2)
                        {
                            // With In and a null in the list, "(col in (...)" is left open on
                            // purpose; the "or col is null)" below closes it. For example, names
                            // [@p0, null] give "(col in (@p0)" followed by "or col is null)".
                            valuesInQuery = valuesInQuery.Remove(0, 2);

                            where.AppendFormat(nullCheckNeeded && theOperator == ExpressionOperators.In ? "and	({0} in ({1})" + Environment.NewLine : GetWhereFormat(theOperator), criterionPart, valuesInQuery.ToString());

                            // For NotIn, the null test is added with "and", so null values are
                            // excluded as well as the listed ones.
                            if (nullCheckNeeded)
                            {
                                switch (theOperator)
                                {
                                    case ExpressionOperators.In:
                                        where.AppendFormat("or	{0} is null)" + Environment.NewLine, criterionPart);
                                        break;
                                    case ExpressionOperators.NotIn:
                                        where.AppendFormat("and	{0} is not null" + Environment.NewLine, criterionPart);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Nothing in the criteria, query will fail if empty.

                            switch (theOperator)
                            {
                                // With no non-null name, an empty "in ()" would be invalid SQL, so
                                // a constant is used: In matches nothing, and NotIn matches
                                // everything.
                                case ExpressionOperators.In:
                                    where.AppendLine("and	1 <> 1");
                                    break;
                                case ExpressionOperators.NotIn:
                                    where.AppendLine("and	1 = 1");
                                    break;
                            }
                        }
                        break;
                    // Comparing with "= NULL" never matches in SQL, so a DBNull value is rewritten
                    // to "is null"; IsNot does the same with "is not null".
                    case ExpressionOperators.Is:
                        if (value == DBNull.Value) where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(ExpressionOperators.IsNull), args);
                        else where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(ExpressionOperators.Is), args);
                        break;
                    case ExpressionOperators.IsNot:
                        if (value == DBNull.Value) where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(ExpressionOperators.IsNotNull), args);
                        else where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(ExpressionOperators.IsNot), args);
                        break;
                    // For Exists, a condition is appended only when the right-hand side is a value
                    // expression; otherwise nothing is written here.
                    case ExpressionOperators.Exists:
                        if(rightHandSideIsValueExpression) where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(theOperator), args);
                        break;
                    default:
                        where.AppendFormat(CultureInfo.InvariantCulture, GetWhereFormat(theOperator), args);
                        break;
                }
            }
            
            /// <summary>
            /// Writes a constant WXBO_Type column holding the entity's assembly-qualified type name
            /// without its version and culture parts.
            /// </summary>
            internal static void CreateTypeColumnForSingleMap(StringBuilder columns, Entity entity)
            {
                var typeColumn = string.Empty;
                // Get the friendly name of the type (without the version)
                var typeName = entity.EntityType.AssemblyQualifiedName;
                typeColumn = typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                typeName = typeName.Substring(typeColumn.Length);
                typeColumn += typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 2);
                typeColumn += typeName;

                // The type column goes at the very start of the column list, ahead of the columns
                // already there.
                columns.Insert(0, "	WXBO_Type = '" + typeColumn + "'," + Environment.NewLine);
            }

            /// <summary>
            /// Builds a CASE expression for WXBO_Type that picks the most derived type whose table
            /// row exists. It also adds each derived table's columns and its LEFT JOIN, and adds
            /// any missing aliases to aliasMap.
            /// </summary>
            internal static void CreateTypeColumnForMultipleMaps(StringBuilder columns, Collection<string> joins, Dictionary<Map, string> aliasMap, Entity entity, List<Map> derivedMaps)
            {
                var sb = new StringBuilder("	WXBO_Type = case" + Environment.NewLine);
                var typeName = string.Empty;
                var typeColumn = string.Empty;

                foreach (var derivedMap in derivedMaps)
                {
                    // A derived map with no alias yet uses its table name as its alias, and that
                    // alias is kept in aliasMap for the caller.
                    if (!aliasMap.ContainsKey(derivedMap)) aliasMap.Add(derivedMap, derivedMap.Table.Name);

                    var aliasName = aliasMap[derivedMap];

                    foreach (var col in derivedMap.Table.Columns)
                    {
                        // Each column is given the name alias_column. For example, [Order].[Total]
                        // becomes Order_Total, which keeps same-named columns from different
                        // tables apart.
                        columns.AppendFormat("	[{0}].[{1}] as {0}_{1}," + Environment.NewLine, aliasName, col.Name);
                    }


                    var relationship = derivedMap.BasedOnRelationship;
                    // The derived table can only be joined through its BasedOnRelationship, so a
                    // map without one causes an exception.
                    if (relationship == null) throw new PersistenceException("Missing required BasedOnRelationship value for '{0}'", derivedMap.Entity.EntityType.AssemblyQualifiedName);

                    // The derived table's parent-side column is matched to the base table's
                    // child-side column; a left join keeps base rows that have no derived row.
                    var join = string.Format(CultureInfo.InvariantCulture, "left join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", derivedMap.Table.Name, aliasName, relationship.ColumnJoin.ParentColumn.Name, relationship.Child.Name, relationship.ColumnJoin.ChildColumn.Name);
                    if (!joins.Contains(join)) joins.Add(join);


                    // Get the friendly name of the type (without the version)
                    typeName = derivedMap.Entity.EntityType.AssemblyQualifiedName;
                    typeColumn = typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                    typeName = typeName.Substring(typeColumn.Length);
                    typeColumn += typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                    typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                    typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                    typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 2);
                    typeColumn += typeName;

                    // The branches follow the order of derivedMaps, and SQL takes the first WHEN
                    // that holds, so an earlier map wins when several derived rows exist.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "		when [{0}].[{1}] is not null then '{2}'", aliasName, relationship.ColumnJoin.ParentColumn.Name, typeColumn));
                }

                // Get the friendly name of the type (without the version)

                typeName = entity.EntityType.AssemblyQualifiedName;
                typeColumn = typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                typeName = typeName.Substring(typeColumn.Length);
                typeColumn += typeName.Substring(0, typeName.IndexOf(", ", StringComparison.Ordinal) + 2);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 1);
                typeName = typeName.Substring(typeName.IndexOf(",", StringComparison.Ordinal) + 2);
                typeColumn += typeName;

                // If no derived row exists, the else branch falls back to the entity's own
                // shortened type name.
                sb.AppendLine("		else '" + typeColumn + "'" + Environment.NewLine + "	end,");


                // The finished CASE expression is inserted before all the columns added above.
                columns.Insert(0, sb.ToString());
            }

            /// <summary>
            /// Returns the table name or alias that holds keyColumn, and sets keyColumn to the
            /// column on that table and foreignColumn to the column it is matched with. For
            /// association links, it also appends the join that brings the association table into
            /// the query.
            /// </summary>
            internal static string DetermineKeyTableAndColumns(Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member relationalMember, StringBuilder joinsBuilder, RelationshipMap relationshipMap, out Column keyColumn, out Column foreignColumn)
            {
                var isOneToMany = relationshipMap.Relationship != null;
                var isParentSide = relationalMember.IsParentSide;

                // In the one-to-many case no join is needed: keyColumn and the returned table are
                // on the far side of the relationship from the member.
                if (isOneToMany)
                {
                    keyColumn = isParentSide ? relationshipMap.Relationship.ColumnJoin.ChildColumn : relationshipMap.Relationship.ColumnJoin.ParentColumn;
                    foreignColumn = isParentSide ? relationshipMap.Relationship.ColumnJoin.ParentColumn : relationshipMap.Relationship.ColumnJoin.ChildColumn;

                    var relationship = relationalMember.IsParentSide ? relationshipMap.Relationship.Child : relationshipMap.Relationship.Parent;

                    return relationship.Name;

                }
                else
                {
                    // In the many-to-many case the association table is inner joined under the
                    // alias "{foreignTable}_association". For example, a foreign table Tag gives
                    // [Tag_association] joined to [Tag].
                    if (isParentSide)
                    {
                        var associationTable = relationshipMap.ParentRelationship.Parent;
                        var foreignTable = relationshipMap.ChildRelationship.Child.Name;

                        joinsBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "join	[{0}] [{1}_association] on [{1}_association].[{2}] = [{1}].[{3}]", associationTable.Name, foreignTable, relationshipMap.ChildRelationship.ColumnJoin.ParentColumn.Name, relationshipMap.ChildRelationship.ColumnJoin.ChildColumn.Name));

                        keyColumn = relationshipMap.ParentRelationship.ColumnJoin.ParentColumn;
                        foreignColumn = relationshipMap.ParentRelationship.ColumnJoin.ChildColumn;

                        // The caller should qualify keyColumn with this association alias, not
                        // with the foreign table's name.
                        return foreignTable + "_association";
                    }
                    else
                    {
                        var associationTable = relationshipMap.ChildRelationship.Parent;
                        var foreignTable = relationshipMap.ParentRelationship.Child.Name;

                        joinsBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "join	[{0}] [{1}_association] on [{1}_association].[{2}] = [{1}].[{3}]", associationTable.Name, foreignTable, relationshipMap.ParentRelationship.ColumnJoin.ParentColumn.Name, relationshipMap.ParentRelationship.ColumnJoin.ChildColumn.Name));

                        keyColumn = relationshipMap.ChildRelationship.ColumnJoin.ParentColumn;
                        foreignColumn = relationshipMap.ChildRelationship.ColumnJoin.ChildColumn;

                        return foreignTable + "_association";
                    }
                }
            }
            
        }
    }
}
