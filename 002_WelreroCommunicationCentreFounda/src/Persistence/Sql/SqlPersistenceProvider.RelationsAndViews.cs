/*
 * Runs the SQL Server side of many-to-many link rows, per-type business object builders and
 * projected "view" queries for a persistence provider. Builders are created once per type and
 * cached in the shared _builders dictionary. Link-table insert and delete commands pick their
 * column order from which side of the relationship the member is on. The view commands build SQL
 * in a fixed order: register the expression and its builder in an expression tree, then fetch
 * columns and joins, then the where clause, transience, view columns and order by. The results are
 * stitched into either a plain select or a ROW_NUMBER paged select with an optional count query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Text;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Query;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
	public partial class SqlPersistenceProvider : PersistenceProvider
	{
		#region Methods
		/// <summary>
		/// Returns the cached SqlBusinessObjectBuilder for a type, creating it from the schema Map
		/// of the entity that matches the type. CheckManyToManyIsDirty uses it to learn the key
		/// column name.
		/// </summary>
		public override BusinessObjectBuilder GetBusinessObjectBuilder(Type businessObjectType)
		{
			if (_isDisposed)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
					"GetBusinessObjectBuilder", "SqlPersistenceProvider"));
			}

			// Queue up all the column setters for the fetch,
			// as they shouldn't change
			lock (((System.Collections.ICollection)_builders).SyncRoot)
			{
				// The builder is created only on the first request for a type. The lock on the
				// dictionary's SyncRoot keeps two threads from both adding the same key, which
				// would make Add throw.
				if (!(_builders.ContainsKey(businessObjectType)))
				{
					Entity entity = Session.Schema.EntitySchema.FindEntity(businessObjectType);
					Map map = Session.Schema.FindMap(entity);
					_builders.Add(businessObjectType, new SqlBusinessObjectBuilder(Session, map));
				}
			}

			return _builders[businessObjectType];
		}

		public override BusinessObjectReader<TBusinessObject> ExecuteReader<TBusinessObject>(Expression expression, int pageIndex, int pageSize)
		{
			if (_isDisposed)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
					"ExecuteReader", "SqlPersistenceProvider"));
			}
			
			if (expression == null) { throw new ArgumentNullException("expression"); }
			if (pageIndex < 0) { throw new ArgumentOutOfRangeException("pageIndex"); }
            if (pageSize <= 0) { throw new ArgumentOutOfRangeException("pageSize"); }

			// The expression is bound to TBusinessObject before the reader is built, so the reader
			// receives an already prepared expression.
			InitializeExpression(expression, typeof(TBusinessObject));

            if (pageSize <= 0)
            {
                return new SqlBusinessObjectReader<TBusinessObject>(this, Session, expression);
            }
            else
            {
                return new SqlBusinessObjectReader<TBusinessObject>(this, Session, expression, pageIndex, pageSize);
            }
		}
		
		/// <summary>
		/// Decides whether a many-to-many member differs from the database by comparing key sets.
		/// It loads the related keys stored in the database, then rebuilds the in-memory graph and
		/// compares its foreign keys by count and by membership.
		/// </summary>
		public override bool CheckManyToManyIsDirty(BusinessObject obj, Member member)
		{
			if (_isDisposed)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
					"CheckManyToManyIsDirty", "SqlPersistenceProvider"));
			}
			
			if (obj == null) { throw new ArgumentNullException("obj"); }
			if (member == null) { throw new ArgumentNullException("member"); }
			if (!member.IsRelational)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MemberNotRelational,
					member.DeclaringType.FullName, member.Alias ?? member.Name);
				throw new ArgumentException(message);
			}
			if (member.EntityRelationship.EntityRelationshipType != EntityRelationshipType.ManyToMany)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Member_RelationshipNotManyToMany,
					member.DeclaringType.FullName, member.Alias ?? member.Name, member.EntityRelationship.Name);
				throw new ArgumentException(message);
			}
			// A hidden member is never reported as dirty.
			if (member.IsHidden) { return false; }
			// An object from another session that is Unknown or Unchanged cannot have been edited,
			// so no database round trip is made for it.
			if (!obj.Session.Equals(Session))
			{
				// If it's not new or dirty, it can't be different - it's obviously not been edited yet
				if (obj.State == BusinessObjectState.Unknown || obj.State == BusinessObjectState.Unchanged) { return false; }
			}
			// The value holder is read by reflection. If it has not been lazy loaded, the
			// collection was never fetched into memory, so there is nothing in memory that could
			// differ.
			if (member.IsLazyLoadable && !(((MemberInfo)member.ValueHolderField).GetValue(obj) as IValueHolder).LazyLoaded) { return false; }

			// First, we're going to need to know what the db has in store
			Map map = Session.Schema.FindMap(member.IsParentSide
				? member.EntityRelationship.Child : member.EntityRelationship.Parent);
			// The keys come from the Map of the other side of the relationship. When the member is
			// on the parent side, that is the child entity; otherwise it is the parent.
			Collection<Guid> currentDbKeys = new Collection<Guid>();
			using (DbCommand command = CreateFetchAllCommand(obj, member, map))
			{
				// If opening the existing connection throws, a fresh connection from
				// CreateConnection replaces it and is opened once more. A second failure
				// propagates to the caller.
				if (command.Connection.State != ConnectionState.Open)
				{
					try
					{
						command.Connection.Open();
					}
					catch
					{
						command.Connection = CreateConnection();
						command.Connection.Open();
					}
				}
				// CloseConnection closes the connection when the reader is disposed, because the
				// command itself does not own it.
				using (DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
				{
					// The key column name comes from the related type's cached builder, so the
					// column read here matches the one the builder maps.
					string columnName = GetBusinessObjectBuilder(map.Entity.EntityType).KeySetter.ColumnName;
					int oridinal = reader.GetOrdinal(columnName);
					while (reader.Read())
					{
						// GetGuid requires the key column to hold uniqueidentifier values; any
						// other type makes it throw.
						currentDbKeys.Add(reader.GetGuid(oridinal));
					}
				}
			}

			// Now get what we've got in memory
			Session.Context.ConstructGraph(Session.Context.IdentityMap[obj], obj); // ensure that everything is in place
			// ConstructGraph runs first so that the identity map entry for the member has its
			// ForeignKeys in place before they are read.
			Collection<ObjectKey> currentInMemoryKeys = Session.Context.IdentityMap[obj][member.Name].ForeignKeys;

			// Now check them
			// No need for detailed analysis, just check the count and presence
			if (currentDbKeys.Count != currentInMemoryKeys.Count) { return true; }
			foreach (ObjectKey o in currentInMemoryKeys)
			{
				// Each in-memory KeyValue is cast to Guid, which throws InvalidCastException for a
				// key of another type.
				if (!(currentDbKeys.Contains((Guid)o.KeyValue))) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Builds a command that adds one row to the link table for the pair of keys, but only when
		/// that exact pair is not already present. Running it twice therefore leaves a single row.
		/// </summary>
		public override DbCommand CreateInsertCommand(Member member, ObjectKey objectKey, ObjectKey foreignKey)
		{
			if (_isDisposed)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
					"CreateInsertCommand", "SqlPersistenceProvider"));
			}
			
			if (member == null) { throw new ArgumentNullException("member"); }
			if (objectKey == null) { throw new ArgumentNullException("objectKey"); }
			if (foreignKey == null) { throw new ArgumentNullException("foreignKey"); }
			if (!member.IsRelational)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MemberNotRelational,
					member.DeclaringType.FullName, member.Alias ?? member.Name);
				throw new ArgumentException(message);
			}
			if (member.EntityRelationship.EntityRelationshipType != EntityRelationshipType.ManyToMany)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Member_RelationshipNotManyToMany,
					member.DeclaringType.FullName, member.Alias ?? member.Name, member.EntityRelationship.Name);
				throw new ArgumentException(message);
			}

			// Without a RelationshipMap there is no link table to write to, so the call fails with
			// ArgumentException instead of producing partial SQL.
			RelationshipMap relMap = Session.Schema.FindRelationshipMap(member);
			if (relMap == null)
			{
				string message = string.Format(CultureInfo.CurrentUICulture,
					Properties.Resources.MissingRelationshipMap, member.EntityRelationship.Name);
				throw new ArgumentException(message);
			}
			// The command is created on a new connection that is not opened here. Opening it and
			// running the command are left to the caller.
			SqlCommand command = CreateConnection().CreateCommand() as SqlCommand;
			// The link table is the parent table of the map's ChildRelationship.
			// CreateDeleteCommand uses the same table.
			Table table = relMap.ChildRelationship.Parent;
			// {1} and {2} add the primary key column with newid() only when the link table has a
			// primary key. {3} is the column for this object and {4} the column for the other
			// object; the two are swapped when the member is not on the parent side.
			command.CommandText = string.Format(CultureInfo.InvariantCulture,
@"if (select count(1) from [{0}] where [{3}] = @objectKey and [{4}] = @foreignKey) = 0
begin
	insert into
		[{0}]
		(
			{1}[{3}],
			[{4}]
		)
	values
	(
		{2}@objectKey,
		@foreignKey
	)
end", // table, column name stuff, object key string, parent key, child key
				table.Name, table.PrimaryKey == null ? "" : ("[" + table.PrimaryKey.Name + "],\r\n\t\t\t"), table.PrimaryKey == null ? "" : ("newid(),\r\n\t\t"),
				member.IsParentSide ? relMap.ParentRelationship.ColumnJoin.ParentColumn.Name : relMap.ChildRelationship.ColumnJoin.ParentColumn.Name,
				member.IsParentSide ? relMap.ChildRelationship.ColumnJoin.ParentColumn.Name : relMap.ParentRelationship.ColumnJoin.ParentColumn.Name);
			// Both keys are passed as parameters rather than written into the SQL text.
			command.Parameters.AddWithValue("@objectKey", objectKey.KeyValue);
			command.Parameters.AddWithValue("@foreignKey", foreignKey.KeyValue);
			return command;
		}

		/// <summary>
		/// Builds a command that deletes this object's link rows, except those whose other-side key
		/// is listed in foreignKeysToKeep. A null or empty list adds no filter, so every link row
		/// for objectKey is deleted.
		/// </summary>
		public override DbCommand CreateDeleteCommand(Member member, ObjectKey objectKey, Collection<ObjectKey> foreignKeysToKeep)
		{
			if (_isDisposed)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
					"CreateDeleteCommand", "SqlPersistenceProvider"));
			}
			
			if (member == null) { throw new ArgumentNullException("member"); }
			if (objectKey == null) { throw new ArgumentNullException("objectKey"); }
			if (!member.IsRelational)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.MemberNotRelational,
					member.DeclaringType.FullName, member.Alias ?? member.Name);
				throw new ArgumentException(message);
			}
			if (member.EntityRelationship.EntityRelationshipType != EntityRelationshipType.ManyToMany)
			{
				string message = string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Member_RelationshipNotManyToMany,
					member.DeclaringType.FullName, member.Alias ?? member.Name, member.EntityRelationship.Name);
				throw new ArgumentException(message);
			}

			RelationshipMap relMap = Session.Schema.FindRelationshipMap(member);
			if (relMap == null)
			{
				string message = string.Format(CultureInfo.CurrentUICulture,
					Properties.Resources.MissingRelationshipMap, member.EntityRelationship.Name);
				throw new ArgumentException(message);
			}

			SqlCommand command = CreateConnection().CreateCommand() as SqlCommand;
			StringBuilder whereClause = new StringBuilder();
			if (foreignKeysToKeep != null)
			{
				// The filter applies to the other side's column, chosen the reverse way from the
				// @objectKey column below.
				string columnName = member.IsParentSide ? relMap.ChildRelationship.ColumnJoin.ParentColumn.Name : relMap.ParentRelationship.ColumnJoin.ParentColumn.Name;
				// A single key to keep becomes a plain "<>" comparison on one @foreignKey
				// parameter.
				if (foreignKeysToKeep.Count == 1)
				{
					whereClause.AppendFormat("\r\nand\t[{0}] <> @foreignKey", columnName);
					command.Parameters.AddWithValue("@foreignKey", foreignKeysToKeep[0].KeyValue);
				}
				else if (foreignKeysToKeep.Count > 1)
				{
					// Several keys become "not in" with numbered parameters. Example: three keys
					// produce "not in (@foreignKey1, @foreignKey2, @foreignKey3)".
					whereClause.AppendFormat("\r\nand\t[{0}] not in (", columnName);
					int count = 1;
					foreach (ObjectKey key in foreignKeysToKeep)
					{
						// The text uses the current value of count, and the next line adds the
						// parameter under the same number before incrementing it, so the names in
						// the SQL and in the parameter list stay paired.
						whereClause.Append((count == 1 ? "" : ", ") + "@foreignKey" + (count).ToString());
						command.Parameters.AddWithValue("@foreignKey" + (count++).ToString(), key.KeyValue);
					}
					whereClause.Append(')');
				}
			}
			
			Table table = relMap.ChildRelationship.Parent;
			// {1} is this object's column in the link table. It matches the column that
			// CreateInsertCommand fills from @objectKey.
			command.CommandText = string.Format(CultureInfo.InvariantCulture,
@"delete from
	[{0}]
where
	[{1}] = @objectKey{2}", // table name, parent key or child key, where clause
				table.Name, member.IsParentSide ? relMap.ParentRelationship.ColumnJoin.ParentColumn.Name : relMap.ChildRelationship.ColumnJoin.ParentColumn.Name, whereClause.ToString());
			command.Parameters.AddWithValue("@objectKey", objectKey.KeyValue);
			return command;
		}

        /// <summary>
        /// Create a View command, for returning projected data.
        /// </summary>
        /// <param name="expression">The Expression to evaluate</param>
        /// <returns>A generated command, or null if no projected data</returns>
		public override DbCommand CreateViewCommand(Expression expression)
        {
            // Passing -1 means no "top" clause is emitted.
            return CreateViewCommand(expression, -1);
        }

        /// <summary>
        /// Create a View command, for returning projected data.
        /// </summary>
        /// <param name="expression">The Expression to evaluate</param>
        /// <param name="maxResults">The maximum results to return (or max int if less than 1)</param>
        /// <returns>A generated command, or null if no projected data</returns>
        public override DbCommand CreateViewCommand(Expression expression, int maxResults)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
                    "CreateViewCommand", "SqlPersistenceProvider"));
            }

            #region Parameter validation

            if (expression == null) { throw new ArgumentNullException("expression"); }
            // The query type comes from the builder, so an expression without a builder or a
            // QueryType cannot be resolved to a Map.
            if (expression.Builder == null || expression.Builder.QueryType == null)
            {
                throw new ArgumentException("expression is invalid: it was either not built with an ExpressionBuilder or the QueryType property of the Builder is not set", "expression");
            }

            #endregion

            // Prepare the StringBuilders and Collections that we're going to use
            StringBuilder columns = new StringBuilder();
            // Joins, where text and parameters are filled in by the helper calls below. Each of
            // them writes into these shared collections.
            Collection<string> joins = new Collection<string>();
            // The where text starts with the fixed prefix "where\r\n\t". The length checks during
            // stitching compare against this prefix.
            StringBuilder whereBuilder = new StringBuilder("where\r\n\t");
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            Type queryType = expression.Builder.QueryType;
            Entity entity = Session.Schema.EntitySchema.FindEntity(queryType);
            Map map = Session.Schema.FindMap(entity);
            if (map == null)
            {
                throw new PersistenceException("Missing required Map for '{0}'", queryType.AssemblyQualifiedName);
            }
            // The path starts as the root table name. Each helper step can return a longer path
            // for the next one.
            string criterionPath = map.Table.Name;
            // Maps each expression to its path and to a per-Map alias dictionary. Every helper
            // reads and writes this tree, and the final from clause takes its alias from it.
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();

            Pair<string, Dictionary<Map, string>> leaf = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath);
            criterionPath = leaf.First;
            // The builder gets its own leaf but shares the expression's alias dictionary. This way
            // aliases generated through either of them resolve to the same names.
            Pair<string, Dictionary<Map, string>> builderLeaf = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.Builder, criterionPath);
            builderLeaf.Second = leaf.Second;

            // Fills the default columns and joins for the root Map and returns the path that the
            // where, view and order-by steps use.
            criterionPath = CreateFetchCommandFromType(map, criterionPath, columns, joins, expressionTree);
            BuildWherePart(expression, criterionPath, whereBuilder, parameters, joins, expressionTree);
            ExpandWhereForTransience(expression, whereBuilder, parameters, expressionTree);

            #region View
            // The View folk that need to stay on the top level will be the only remaining columns
            // But we need to do an initial strip off of the existing ones
            if (expression.Builder.View.Count > 0)
            {
                // When view entries exist, the default columns are discarded, so the select
                // returns only one column per view entry.
                columns.Remove(0, columns.Length);
                
                // The index i is passed down with each entry so that each view column can be built
                // from its own position.
                for (int i = 0; i < expression.Builder.View.Count; i++)
                {
                    ViewExpression currentViewExpression = expression.Builder.View[i];
                    StringBuilder viewColumnWhereBuilder = new StringBuilder();
                    Collection<string> viewColumnJoins = new Collection<string>();

                    // Select...
                    if (CheckForSelectExpression(currentViewExpression.Expression))
                    {
                        // A select expression becomes a correlated subquery column. Its joins go
                        // inside the subquery rather than into the outer from clause.
                        BuildViewColumnForSelect(columns, parameters, criterionPath, i, currentViewExpression, viewColumnWhereBuilder, viewColumnJoins, expressionTree);
                    }
                    else
                    {
                        // Create, and maybe update, the join collection
                        BuildViewColumn(i, currentViewExpression.Expression, viewColumnWhereBuilder, viewColumnJoins, criterionPath, columns, parameters, expressionTree);
                        // Joins are merged into the outer query only when the view column produced
                        // any.
                        if (viewColumnJoins.Count > 0)
                        {
                            ExpandJoinsForViewExpression(joins, viewColumnWhereBuilder, viewColumnJoins, currentViewExpression.Expression, expressionTree);
                        }
                    }
                }
            }
            #endregion

            // A non-OrderExpression is passed as null. The order-by text is appended to
            // whereBuilder, which is why the paged variant can cut it out of that text.
            BuildOrderByPart(expression as OrderExpression, criterionPath, joins, columns, whereBuilder, parameters, expressionTree);

            #region Stitch
            // When too few column characters were produced, no select is built and null is
            // returned. The columns built below end with ",\r\n", which is why three characters
            // are trimmed.
            if (columns.Length > 5)
            {
                // Remove the last comma
                columns.Remove(columns.Length - 3, 3);

                // Now on with the rest of it
                SqlCommand command = CreateConnection().CreateCommand() as SqlCommand;
                StringBuilder join = new StringBuilder();
                foreach (string s in joins) { join.AppendLine(s); }
                // When more than the bare prefix was written, characters are removed starting at
                // index 7, right after "where\r\n": six when the character at index 11 is a
                // carriage return, otherwise four.
                if (whereBuilder.Length > 12) { whereBuilder = whereBuilder.Remove(7, whereBuilder[11] == '\r' ? 6 : 4); }
                // "top N" is emitted only when maxResults is at least 1. {3} is the root Map's
                // alias from the expression leaf, so it matches the aliases used in the join
                // strings.
                command.CommandText = string.Format(CultureInfo.InvariantCulture, "select{0}\r\n{1}\r\nfrom\r\n\t[{2}] [{3}]\r\n{4}{5}",
                    maxResults < 1 ? string.Empty : " top " + maxResults.ToString(), columns.ToString(), map.Table.Name, SqlPersistenceProvider.Helper.GetExpressionLeaf(expressionTree, expression).Second[map],
                    join.ToString(), whereBuilder.Length > 9 ? whereBuilder.ToString() : string.Empty);
                    // Values in the third and fourth line ("[{2}] [{3}]") have to match that used to create the join strings

                foreach (string s in parameters.Keys)
                {
                    // A parameter is added only if its name occurs in the final SQL. Values that
                    // are themselves Expressions are never sent as parameters.
                    if (command.CommandText.Contains(s) && !(parameters[s] is Expression))
                    {
                        command.Parameters.AddWithValue(s, parameters[s]);
                    }
                }

                return command;
            }
            else
            {
                // Null signals that there was no projected data to select.
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Create a View command for returning a page of data, where some projected data is present.
        /// </summary>
        /// <param name="expression">The Expression to evaluate</param>
        /// <param name="pageIndex">The index of the page to evaluate (in the format of page number - 1 = index)</param>
        /// <param name="pageSize">The number of records to return on a page (or integer max value for all results)</param>
        /// <param name="count">A count of the number of projected values</param>
        /// <returns>A generated command, or null if no projected data or page is out of range</returns>
        public override DbCommand CreateViewCommand(Expression expression, int pageIndex, int pageSize, ref int count)
        {
            // Builds the same select as the overload above, then wraps it in ROW_NUMBER paging.
            // When count is -1, it first runs a count query and writes the total back through
            // count.
            if (_isDisposed)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method,
                    "CreateViewCommand", "SqlPersistenceProvider"));
            }

            #region Parameter validation

            if (expression == null) { throw new ArgumentNullException("expression"); }
            if (expression.Builder == null || expression.Builder.QueryType == null)
            {
                throw new ArgumentException("expression is invalid: it was either not built with an ExpressionBuilder or the QueryType property of the Builder is not set", "expression");
            }

            #endregion

            // Prepare the StringBuilders and Collections that we're going to use
            StringBuilder columns = new StringBuilder();
            Collection<string> joins = new Collection<string>();
            StringBuilder whereBuilder = new StringBuilder("where\r\n\t");
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            Type queryType = expression.Builder.QueryType;
            Entity entity = Session.Schema.EntitySchema.FindEntity(queryType);
            Map map = Session.Schema.FindMap(entity);
            if (map == null)
            {
                throw new PersistenceException("Missing required Map for '{0}'", queryType.AssemblyQualifiedName);
            }
            string criterionPath = map.Table.Name;
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();

            Pair<string, Dictionary<Map, string>> leaf = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression, criterionPath);
            criterionPath = leaf.First;
            Pair<string, Dictionary<Map, string>> builderLeaf = SqlPersistenceProvider.Helper.UpdateExpressionTree(expressionTree, expression.Builder, criterionPath);
            builderLeaf.Second = leaf.Second;

            criterionPath = CreateFetchCommandFromType(map, criterionPath, columns, joins, expressionTree);
            BuildWherePart(expression, criterionPath, whereBuilder, parameters, joins, expressionTree);
            ExpandWhereForTransience(expression, whereBuilder, parameters, expressionTree);

            #region View
            // The View folk that need to stay on the top level will be the only remaining columns
            // But we need to do an initial strip off of the existing ones
            if (expression.Builder.View.Count > 0)
            {
                columns.Remove(0, columns.Length);

                for (int i = 0; i < expression.Builder.View.Count; i++)
                {
                    ViewExpression currentViewExpression = expression.Builder.View[i];
                    StringBuilder viewColumnWhereBuilder = new StringBuilder();
                    Collection<string> viewColumnJoins = new Collection<string>();

                    // Select...
                    if (CheckForSelectExpression(currentViewExpression.Expression))
                    {
                        BuildViewColumnForSelect(columns, parameters, criterionPath, i, currentViewExpression, viewColumnWhereBuilder, viewColumnJoins, expressionTree);
                    }
                    else
                    {
                        // Create, and maybe update, the join collection
                        BuildViewColumn(i, currentViewExpression.Expression, viewColumnWhereBuilder, viewColumnJoins, criterionPath, columns, parameters, expressionTree);
                        if (viewColumnJoins.Count > 0)
                        {
                            ExpandJoinsForViewExpression(joins, viewColumnWhereBuilder, viewColumnJoins, currentViewExpression.Expression, expressionTree);
                        }
                    }
                }
            }
            #endregion

            // The where text is saved before the order-by step appends to it, so that the count
            // query and the inner select get no "order by".
            string whereClauseWithoutOrderBy = whereBuilder.ToString();
            BuildOrderByPart(expression as OrderExpression, criterionPath, joins, columns, whereBuilder, parameters, expressionTree);
            string orderByOnwards = whereBuilder.ToString();
            // Everything from the first "order by" onward is kept for the OVER clause. When none
            // was built, this is empty.
            orderByOnwards = orderByOnwards.IndexOf("order by", StringComparison.CurrentCultureIgnoreCase) > -1 ? orderByOnwards.Substring(orderByOnwards.IndexOf("order by", StringComparison.CurrentCultureIgnoreCase)) : "";

            #region Stitch
            if (columns.Length > 5)
            {
                // Remove the last comma
                columns.Remove(columns.Length - 3, 3);

                // Now on with the rest of it
                StringBuilder join = new StringBuilder();
                foreach (string s in joins) { join.AppendLine(s); }
                string columnsString = columns.ToString();

                //if order by clause is empty set the value to the first column or Column0 value
                if (string.IsNullOrEmpty(orderByOnwards))
                {
                    // ROW_NUMBER needs an ordering, so an empty order by falls back to the first
                    // view expression's Name, or to [Column0] when there are no view entries.
                    if (expression.Builder.View.Count > 0)
                    {
                        orderByOnwards = "order by\r\n\t" + expression.Builder.View[0].Expression.Name;
                    }
                    else
                    {
                        orderByOnwards = "order by\r\n\t" + "[Column0]";
                    }
                }
                // The same prefix trimming as in the unpaged overload, applied to the text saved
                // before the order-by step.
                if (whereClauseWithoutOrderBy.Length > 12) { whereClauseWithoutOrderBy = whereClauseWithoutOrderBy.Remove(7, whereClauseWithoutOrderBy[11] == '\r' ? 6 : 4); }

                #region count query
                //get total number of records
                if (count == -1)
                {
                    // The count query runs only when the caller passes -1. Any other value is
                    // taken as the total and used as is for the page-range check.
                    using (DbConnection countConnection = CreateConnection())
                    using (SqlCommand countCommand = countConnection.CreateCommand() as SqlCommand)
                    {
                        // Both commands take their timeout from Settings.Default.CommandTimeout.
                        countCommand.CommandTimeout = Settings.Default.CommandTimeout;
                        // The count query reuses the same table, alias, joins and where text as
                        // the data query, so it counts exactly the rows that get paged.
                        countCommand.CommandText = string.Format(CultureInfo.InvariantCulture, "\r\nselect count(*)\r\nfrom\r\n\t[{0}] [{1}]\r\n{2}{3}",
                            map.Table.Name, SqlPersistenceProvider.Helper.GetExpressionLeaf(expressionTree, expression).Second[map],
                            join.ToString(), whereClauseWithoutOrderBy.Length > 9 ? whereClauseWithoutOrderBy : string.Empty);

                        countConnection.Open();
                        string countQuery = countCommand.CommandText;
                        foreach (string s in parameters.Keys)
                        {
                            // A name must be followed by a carriage return, ")", "," or a space to
                            // count as present. This way "@p1" is not matched inside "@p10".
                            if ((
                                countQuery.Contains(s + "\r") || countQuery.Contains(s + ")") || countQuery.Contains(s + ",") || countQuery.Contains(s + " "))
                                && !(parameters[s] is Expression))
                            {
                                countCommand.Parameters.AddWithValue(s, parameters[s]);
                            }
                        }

                        using (DbDataReader dataReader = countCommand.ExecuteReader())
                        {
                            dataReader.Read();
                            // Only the first row's first column is read. It is converted through
                            // its string form into an Int32.
                            count = Convert.ToInt32((dataReader[0]).ToString(), CultureInfo.InvariantCulture);
                        }
                        countConnection.Close();
                    }
                }
                //update page index if out of range. This will result in the last page being loaded
                if (pageSize != int.MaxValue && count > 0 && (pageSize * (pageIndex + 1)) - pageSize + 1 > count)
                {
                    // When the requested page starts past the last row, the last page is loaded
                    // instead. Example: count 45, pageSize 10, pageIndex 7 gives start row 71 >
                    // 45, so pageIndex becomes ceil(4.5) - 1 = 4, covering rows 41-50. This is
                    // skipped for int.MaxValue page sizes and a zero count.
                    pageIndex = (int)Math.Ceiling((((decimal)count / (decimal)pageSize))) - 1;
                }
                #endregion

                #region select query
                // Rows are numbered from 1. Example: pageIndex 2 and pageSize 10 give rows 21
                // through 30. pageSize int.MaxValue with pageIndex 0 gives rows 1 through
                // int.MaxValue.
                int lastRow = pageSize * (pageIndex + 1);
                int startRow = lastRow - pageSize + 1;
                // The connection is neither opened nor disposed here. It travels with the returned
                // command.
                DbConnection connection = CreateConnection();
                SqlCommand command = connection.CreateCommand() as SqlCommand;
                command.CommandTimeout = Settings.Default.CommandTimeout;
                // The inner select is wrapped as derived table "dt" so that ROW_NUMBER can be
                // computed over it. The outer query keeps rows BETWEEN the start and last row,
                // inclusive, in row number order.
                command.CommandText = string.Format(CultureInfo.InvariantCulture, "\r\nSELECT *\r\nFROM (\r\n" +
                "  SELECT *, ROW_NUMBER() OVER ({1}) AS 'RowNumber'\r\n  " +
                "FROM (\r\n\tselect\r\n\t{0}\r\n\tfrom\r\n\t\t[{2}] [{3}]\r\n\t{4}{5}\r\n  " +
                ") dt\r\n) temptable\r\nWHERE RowNumber BETWEEN {6} AND {7}\r\nORDER BY RowNumber",
                    columnsString, orderByOnwards, 
                    map.Table.Name, SqlPersistenceProvider.Helper.GetExpressionLeaf(expressionTree, expression).Second[map],
                    join.ToString(), whereClauseWithoutOrderBy.Length > 9 ? whereClauseWithoutOrderBy : string.Empty,
                    startRow, lastRow );
                // Values in the third and fourth line ("[{2}] [{3}]") have to match that used to create the join strings
                string whereClause = command.CommandText;
                // The same suffix test as the count query decides which parameters are attached.
                foreach (string s in parameters.Keys)
                {
                    if ((
                        whereClause.Contains(s + "\r")|| whereClause.Contains(s + ")") || whereClause.Contains(s + ",") || whereClause.Contains(s + " "))
                        && !(parameters[s] is Expression))
                    {
                        command.Parameters.AddWithValue(s, parameters[s]);
                    }
                }
                return command;
                #endregion
            }
            else
            {
                // Null means no columns were produced. The count query is not run in this case, so
                // count keeps its input value.
                return null;
            }
            #endregion
        }
        #endregion

        #region Private
        /// <summary>
        /// Appends one correlated subquery column for a select view entry. A MaxResults of 1 yields
        /// a scalar "select top 1". Any other value yields a FOR XML EXPLICIT query, where a Tag 1
        /// row forms the results parent and Tag 2 rows carry the values; a MaxResults of 0 means no
        /// "top" limit.
        /// </summary>
        private void BuildViewColumnForSelect(StringBuilder columns, 
             Dictionary<string, object> parameters, string criterionPath,
             int i, ViewExpression currentViewExpression, StringBuilder viewColumnWhereBuilder,
             Collection<string> viewColumnJoins, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // Inner columns and parameters are built apart from the outer ones. CombineParameters
            // then merges the parameters into the outer dictionary and returns the where text that
            // goes inside the subquery.
            Dictionary<string, object> innerParameters = new Dictionary<string, object>();
            StringBuilder innerColumns = new StringBuilder();
            BuildViewColumn(
                i, currentViewExpression.Expression, viewColumnWhereBuilder, viewColumnJoins,
                criterionPath, innerColumns, innerParameters, expressionTree);

            string whereClause = SqlPersistenceProvider.Helper.CombineParameters(parameters, innerParameters, viewColumnWhereBuilder.ToString());

            if (currentViewExpression.MaxResults == 1)
            {
                columns.AppendFormat(CultureInfo.CurrentCulture,
                    "\t(\r\n\t\tselect top 1\r\n\t\t{0}",
                    innerColumns);
            }
            else
            {
                columns.AppendFormat(CultureInfo.CurrentCulture,
                    "\t(\r\n\t\tselect\r\n\t\t\t[Tag],\r\n\t\t\t[Parent],\r\n\t\t\t[results!1!ordinal],\r\n\t\t\t[result!2!value!element]\r\n\t\tfrom\r\n\t\t(" +
                        "\r\n\t\t\tselect\r\n\t\t\t\t1 as [Tag],\r\n\t\t\t\tnull as [Parent],\r\n\t\t\t\tnull as [results!1!ordinal],\r\n\t\t\t\tnull as [result!2!value!element]" +
                        "\r\n\t\t\tunion all\r\n\t\t\tselect{0}\r\n\t\t\t\t2,\r\n\t\t\t\t1,\r\n\t\t\t\tnull,\t\t\t\r\n\t\t\t{1}",
                    (currentViewExpression.MaxResults == 0 ? string.Empty : " top " + currentViewExpression.MaxResults.ToString()),
                    innerColumns);
            }
            // Drops the last Environment.NewLine.Length + 1 characters written, which are the
            // trailing newline and one more character left from innerColumns.
            columns.Length -= Environment.NewLine.Length + 1;

            // Fortunately, the joins generated by the child query all include an "on" clause, so we can break things apart
            const string joinSeparator = " on";
            // The first join is split at its first " on". The text from index 10 up to that point
            // becomes the subquery's from source, and the text after " on " becomes its first
            // where condition. An empty join list, or a first join without " on", makes this
            // throw.
            string first = viewColumnJoins[0];
            int joinSeparatorIndex = first.IndexOf(joinSeparator, StringComparison.OrdinalIgnoreCase);
            string joinToReturn = first.Substring(10, joinSeparatorIndex - 10);
            columns.AppendFormat(CultureInfo.CurrentCulture, "\r\n\t\t{0}from\r\n\t\t\t{0}{1}\r\n",
                currentViewExpression.MaxResults == 1 ? string.Empty : "\t", joinToReturn);
            // The remaining joins are copied unchanged except for indentation, one level deeper
            // for the XML form.
            for (int j = 1; j < viewColumnJoins.Count; j++)
            {
                // They need tabs, though...
                columns.AppendLine((currentViewExpression.MaxResults == 1 ? "\t\t" : "\t\t\t") + viewColumnJoins[j]);
            }

            // Second bit is the where clause. Again, no easy way, so...
            string secondHalf = first.Substring(joinSeparatorIndex + joinSeparator.Length + 1);
            // The join condition comes first in the where clause, followed by the combined where
            // text, re-indented line by line to fit the subquery.
            columns.AppendFormat(CultureInfo.CurrentCulture, "\t\t{0}where\r\n\t\t\t{0}{1}\r\n\t\t{0}{2}",
                    currentViewExpression.MaxResults == 1 ? string.Empty : "\t", secondHalf,
                    whereClause.Replace(Environment.NewLine, Environment.NewLine + (currentViewExpression.MaxResults == 1 ? "\t\t" : "\t\t\t")));
            // Trims the trailing indentation left by the where text before the closing
            // parenthesis: two characters for the scalar form, three for the XML form.
            columns.Length -= currentViewExpression.MaxResults == 1 ? 2 : 3;

            if (currentViewExpression.MaxResults == 1)
            {
                // The subquery is aliased with the view expression's Name and ends in ",\r\n". The
                // stitch step removes this ending from the last column.
                columns.AppendFormat(CultureInfo.CurrentCulture, "\t) as [{0}],\r\n", currentViewExpression.Expression.Name);
            }
            else
            {
                columns.AppendFormat(CultureInfo.CurrentCulture, "\r\n\t\t) as A\r\n\t\tfor xml explicit\r\n\t) as [{0}],\r\n",
                    currentViewExpression.Expression.Name);
            }
        }
        #endregion
    }
}
