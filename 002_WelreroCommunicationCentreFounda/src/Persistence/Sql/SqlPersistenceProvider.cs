/*
 * Builds and caches SQL Server commands that persist business objects, and reads the database
 * schema from the INFORMATION_SCHEMA views. The insert, update and delete builders walk the
 * inheritance stack of maps for a type and emit one statement per mapped table into a single
 * batch. They cache that batch per type as a template and return a clone, which PrepareCommand
 * receives along with the object. GetColumnMap and ExpandWhereForColumn work out which member
 * supplies each column, and they also shape the parameter names. CreateConnection reuses closed
 * connections from a shared list, and the relational schema is read once and kept in a static
 * field.
 */
namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Welrero.CommunicationCentre.Foundation.Persistence.Common;

    /// <summary>
    /// Represents a Microsoft SQL Server provider.
    /// </summary>
    public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable {
        /// <summary>
        /// Holds four result sets in one batch, which RefreshRelationalSchema reads in this order:
        /// tables; columns ordered by table name and ordinal position; primary-key constraints
        /// joined to their columns; and foreign keys. In the foreign-key set, CCU1 supplies the
        /// referencing table and column, and CCU2 supplies the table and column of the referenced
        /// unique constraint. Reordering the selects would make the readers consume the wrong set.
        /// </summary>
        const string ReadSchemaCommand = "select\r\n    TABLE_CATALOG,\r\n    TABLE_SCHEMA,\r\n    TABLE_NAME,\r\n    TABLE_TYPE\r\nfrom\r\n    INFORMATION_SCHEMA.TABLES\r\n\r\nselect\r\n    TABLE_CATALOG,\r\n    TABLE_SCHEMA,\r\n    TABLE_NAME,\r\n    COLUMN_NAME,\r\n    ORDINAL_POSITION,\r\n    COLUMN_DEFAULT,\r\n    IS_NULLABLE,\r\n    DATA_TYPE,\r\n    CHARACTER_MAXIMUM_LENGTH,\r\n    CHARACTER_OCTET_LENGTH,\r\n    NUMERIC_PRECISION,\r\n    NUMERIC_PRECISION_RADIX,\r\n    NUMERIC_SCALE,\r\n    DATETIME_PRECISION,\r\n    CHARACTER_SET_CATALOG,\r\n    CHARACTER_SET_SCHEMA,\r\n    CHARACTER_SET_NAME,\r\n    COLLATION_CATALOG,\r\n    COLLATION_SCHEMA,\r\n    COLLATION_NAME,\r\n    DOMAIN_CATALOG,\r\n    DOMAIN_SCHEMA,\r\n    DOMAIN_NAME\r\nfrom\r\n    INFORMATION_SCHEMA.COLUMNS\r\norder by\r\n    TABLE_NAME, ORDINAL_POSITION\r\n\r\nselect\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_CATALOG,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_SCHEMA,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_TYPE,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_CATALOG,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_SCHEMA,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_NAME,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.IS_DEFERRABLE,\r\n    INFORMATION_SCHEMA.TABLE_CONSTRAINTS.INITIALLY_DEFERRED,\r\n\tINFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE.COLUMN_NAME\r\nfrom\r\n\t\tINFORMATION_SCHEMA.TABLE_CONSTRAINTS\r\njoin\tINFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE on INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME = INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE.CONSTRAINT_NAME\r\nwhere INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_TYPE = 'PRIMARY KEY'\r\norder by INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_NAME, INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME\r\n\r\nselect\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.CONSTRAINT_CATALOG,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.CONSTRAINT_SCHEMA,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.CONSTRAINT_NAME,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.UNIQUE_CONSTRAINT_CATALOG,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.UNIQUE_CONSTRAINT_SCHEMA,\r\n\tCCU2.TABLE_NAME as UNIQUE_CONSTRAINT_TABLE,\r\n\tCCU2.COLUMN_NAME as UNIQUE_CONSTRAINT_COLUMN_NAME,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.UNIQUE_CONSTRAINT_NAME,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.MATCH_OPTION,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.UPDATE_RULE,\r\n\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.DELETE_RULE,\r\n\tCCU1.TABLE_CATALOG,\r\n\tCCU1.TABLE_SCHEMA,\r\n\tCCU1.TABLE_NAME,\r\n\tCCU1.COLUMN_NAME\r\nfrom\r\n\t\tINFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS\r\njoin\tINFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE CCU1 on INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.CONSTRAINT_NAME = CCU1.CONSTRAINT_NAME\r\njoin\tINFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE CCU2 on INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS.UNIQUE_CONSTRAINT_NAME = CCU2.CONSTRAINT_NAME\r\norder by CCU1.TABLE_NAME";
        /// <summary>
        /// Each public member below except the constructor checks this first, and once it is true
        /// they throw InvalidOperationException instead of touching connections or caches.
        /// </summary>
        bool _isDisposed;
        /// <summary>
        /// Holds every connection that CreateConnection has handed out and has not yet seen
        /// disposed. The collection also serves as its own lock, both when connections are handed
        /// out and when the Disposed handler removes one.
        /// </summary>
        Collection<SqlConnection> _connections = new Collection<SqlConnection>();
        /// <summary>
        /// These dictionaries hold per-type command templates, built on first use and never given
        /// values. Callers only ever receive a Clone, so filling in parameters for one object never
        /// changes the cached template.
        /// </summary>
        Dictionary<Type, SqlCommand> _insertCommands = new Dictionary<Type, SqlCommand>();
        Dictionary<Type, SqlCommand> _updateCommands = new Dictionary<Type, SqlCommand>();
        Dictionary<Type, SqlCommand> _deleteCommands = new Dictionary<Type, SqlCommand>();
        Dictionary<Type, SqlBusinessObjectBuilder> _builders = new Dictionary<Type, SqlBusinessObjectBuilder>();
        /// <summary>
        /// This field is static, so the first schema read serves every instance in the process,
        /// whatever its ConnectionString. RefreshRelationalSchema returns a fresh schema but never
        /// writes to this field.
        /// </summary>
        static Persistence.Schema.RelationalSchema _schema;

        /// <summary>
        /// Constructs a <see cref="SqlPersistenceProvider"/>.
        /// </summary>
        /// <param name="session">The session to which the <see cref="SqlPersistenceProvider"/> belongs.</param>
        public SqlPersistenceProvider(Session session)
            : base(session) {

        }

        /// <summary>
        /// Gets the <b>RelationalSchema</b> of the <see cref="SqlPersistenceProvider"/>.
        /// </summary>
        public override Persistence.Schema.RelationalSchema RelationalSchema {
            get {
                if (_isDisposed) {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_GetProperty,
                        "RelationalSchema",
                        "SqlPersistenceProvider"));
                }
                // This is double-checked locking. The outer test skips the lock on the common
                // cached path, and the inner test stops a thread that waited on the lock from
                // reading the schema a second time.
                if (_schema == null) {
                    lock (_syncRootRelationalSchema) { //have to lock here to prevent duplicate reads of Schema details coming from the DB
                        if (_schema == null) {
                            _schema = RefreshRelationalSchema();
                        }
                    }
                }
                return _schema;
            }
        }

        /// <summary>
        /// Reads the relational schema as it currently exists in the database, rather than relying on 
        /// what is cached in the provider.
        /// </summary>
        public override Persistence.Schema.RelationalSchema RefreshRelationalSchema() {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "RefreshRelationalSchema",
                    "SqlPersistenceProvider"));
            }
            // A new schema object is filled on every call; it is returned to the caller and not
            // stored.
            Persistence.Schema.RelationalSchema result = new Persistence.Schema.RelationalSchema();
            // CreateConnection can hand back a reused connection that is still closed, which is
            // why the state is checked before the command runs.
            using (DbCommand command = CreateConnection().CreateCommand()) {
                command.CommandText = ReadSchemaCommand;
                if (command.Connection.State != System.Data.ConnectionState.Open) {
                    try {
                        command.Connection.Open();
                    } catch {
                        // If opening fails, the command is moved to whatever connection
                        // CreateConnection returns next, and a second failure to open propagates
                        // to the caller.
                        command.Connection = CreateConnection();
                        command.Connection.Open();
                    }
                }
                // CloseConnection closes the connection when the reader is disposed. That returns
                // it to the Closed state that CreateConnection looks for when it reuses a
                // connection.
                using (DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection)) {
                    // If the tables set has no rows, nothing else is read and an empty schema is
                    // returned. Each later set is read only if NextResult finds it, so the helpers
                    // must run in the same order as the selects in ReadSchemaCommand.
                    if (reader.HasRows) {
                        Helper.ReadTables(result, reader);
                        if (reader.NextResult()) {
                            Helper.ReadColumns(result, reader);
                        }
                        if (reader.NextResult()) {
                            Helper.ReadPrimaryKeys(result, reader);
                        }
                        if (reader.NextResult()) {
                            Helper.ReadForeignKeys(result, reader);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an instance of <see cref="SqlConnection"/>.
        /// </summary>
        /// <returns>An instance of <see cref="SqlConnection"/>.</returns>
        public override DbConnection CreateConnection() {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateConnection",
                    "SqlPersistenceProvider"));
            }
            // Only Closed connections are candidates for reuse, so a connection a caller has
            // opened is not handed out again until it closes. The returned connection is not
            // opened here; callers open it themselves.
            SqlConnection connection;
            lock (_connections) {
                connection = _connections.FirstOrDefault(c => c != null && c.State == System.Data.ConnectionState.Closed);
                if (connection == null) {
                    // A new connection is made only when no closed one is available, and it uses
                    // the provider's ConnectionString.
                    connection = new SqlConnection(ConnectionString);
                    // The handler removes a disposed connection from the list so it is never
                    // offered again. It takes the same lock because disposal can happen on any
                    // thread.
                    connection.Disposed += (object sender, EventArgs e) => {
                        try {
                            lock (_connections) {
                                if (_connections.Contains(connection)) {
                                    _connections.Remove(connection);
                                }
                            }
                        } catch (ArgumentOutOfRangeException) { //the collection may already have been changed by another thread
                        }
                    };
                    try {
                        _connections.Add(connection);
                    } catch (IndexOutOfRangeException) { //the collection will throw an out of range exception if the list has been changed by another thread freeing some
                        //connections
                    }
                }
            }
            return connection;
        }

        /// <summary>
        /// Creates and populates a <see cref="SqlCommand"/> to be used for inserting the specified <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObjectType">The <see cref="Type"/> of <see cref="BusinessObject"/> being inserted.</param>
        /// <param name="obj">The <see cref="BusinessObject"/> being inserted.</param>
        /// <returns>A populated <see cref="SqlCommand"/> command that can be executed as an insert statement.</returns>
        public override DbCommand CreateInsertCommand(Type businessObjectType, BusinessObject obj) {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateInsertCommand",
                    "SqlPersistenceProvider"));
            }
            if (businessObjectType == null) {
                throw new ArgumentNullException("businessObjectType");
            }
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            // obj may be a subclass of businessObjectType. The type argument, not obj's runtime
            // type, selects the cached template and the maps.
            if (!businessObjectType.IsAssignableFrom(obj.GetType())) {
                throw new ArgumentException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.BusinessObjectDoesNotMatchTypeParameter, "obj");
            }
            // The insert is refused while DependencyWalker reports dependencies for obj in this
            // session, and the exception message includes obj.ToString().
            if (DependencyWalker.HasDependencies(obj, Session)) {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, global::Welrero.CommunicationCentre.Foundation.Properties.Resources.DependenciesPresent, obj.ToString()), "obj");
            }
            SqlCommand result = null;
            // This lock has no braces, so it covers the whole if/else. The lookup, the build and
            // the Add happen under one lock, and two threads cannot both add a template for the
            // same type.
            lock (_insertCommands)
            if (_insertCommands.ContainsKey(businessObjectType)) {
                result = _insertCommands[businessObjectType].Clone();
            } else {
                // Resolving the type takes two steps: type to entity, then entity to map. A
                // missing link at either step throws ArgumentException naming the type.
                Persistence.Schema.Entity entity = Session.Schema.EntitySchema.FindEntity(businessObjectType);
                if (entity == null) {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
                        global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoEntityForType,
                        businessObjectType.FullName), "businessObjectType");
                }
                Persistence.Schema.Map current = Session.Schema.FindMap(entity);
                if (current == null) {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
                        global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoMapForType,
                        businessObjectType.FullName), "businessObjectType");
                }
                result = new SqlCommand();
                // The stack holds one map per level of the type's inheritance. Each popped map
                // appends one insert statement after the earlier ones, so the batch inserts into
                // the tables in pop order.
                Stack<Persistence.Schema.Map> maps = Session.Schema.GetInheritanceStack(current);
                while (maps.Count > 0) {
                    StringBuilder insert = new StringBuilder();
                    StringBuilder values = new StringBuilder();
                    Persistence.Schema.Map map = maps.Pop();
                    foreach (Persistence.Schema.Column column in map.Table.Columns) {
                        // The parameter name starts as @ plus the entity type name, GetColumnMap
                        // may add relationship segments, and then the member name is appended. For
                        // example, entity Order with member Total gives @Order__Total, and a
                        // column reached through member Customer to member Id gives
                        // @Order__Customer__Id.
                        StringBuilder parameterName = new StringBuilder("@");
                        parameterName.Append(map.Entity.EntityType.Name);
                        Persistence.Schema.ColumnMap columnMap = GetColumnMap(map, column, parameterName, true);
                        // A column with no resolvable member is left out of both the column list
                        // and the values list entirely.
                        if (columnMap != null) {
                            parameterName.AppendFormat("__{0}", columnMap.Member.Name);
                            insert.AppendFormat("\t\t[{0}],\r\n", column.Name);
                            values.AppendFormat("\t{0},\r\n", parameterName);
                            // The parameter type comes from the SqlColumn cast, so every column
                            // here must be a SqlColumn or the cast throws. The column's
                            // nullability is copied onto the parameter.
                            result.Parameters.Add(parameterName.ToString(), ((Sql.Schema.SqlColumn)column).SqlDbType).IsNullable = column.IsNullable;
                        }
                    }
                    // This removes the trailing comma, carriage return and line feed (three
                    // characters) from the last entry. A list with no entries stays empty.
                    if (insert.Length > 3) {
                        insert.Remove(insert.Length - 3, 3);
                    }
                    if (values.Length > 3) {
                        values.Remove(values.Length - 3, 3);
                    }
                    // The statement text is concatenated onto the existing text, so each level's
                    // insert follows the previous one in a single batch.
                    result.CommandText = result.CommandText + string.Format(CultureInfo.InvariantCulture,
                        "insert into\r\n\t[{0}]\r\n\t(\r\n{1}\r\n\t)\r\nvalues\r\n(\r\n{2}\r\n)\r\n\r\n",
                        map.Table.Name, insert.ToString(), values.ToString());
                }
                // The uncloned command is stored as the template, and the caller receives a clone
                // of it.
                _insertCommands.Add(businessObjectType, result);
                result = result.Clone();
            }
            // Both the cached path and the freshly built path reach this point with a new clone,
            // which PrepareCommand receives together with obj.
            PrepareCommand(result, obj);
            return result;
        }

        /// <summary>
        /// Creates and populates a <see cref="SqlCommand"/> to be used for fetching a <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="key">The <see cref="ObjectKey"/> to fetch by.</param>
        /// <returns>A populated <see cref="SqlCommand"/> command that can be executed as a fetchcommand.</returns>
        public override DbCommand CreateFetchCommand(ObjectKey key) {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateFetchCommand",
                    "SqlPersistenceProvider"));
            }
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            // The map comes straight from the key's entity. A missing map throws
            // PersistenceException with the type's assembly-qualified name.
            Persistence.Schema.Map map = Session.Schema.FindMap(key.Entity);
            if (map == null) {
                throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoMapForType,
                    key.Entity.EntityType.AssemblyQualifiedName);
            }
            Stack<Persistence.Schema.Map> maps = Session.Schema.GetInheritanceStack(map);
            StringBuilder columnList = new StringBuilder();
            StringBuilder from = new StringBuilder();
            // The where text starts as "where", a line break and a tab, eight characters in all.
            // Each key condition then appends "and", a tab and the comparison, and the first "and"
            // is cut later.
            StringBuilder where = new StringBuilder("where\r\n\t");
            // The command takes its connection from CreateConnection, and that connection is not
            // opened here.
            DbCommand result = CreateConnection().CreateCommand();
            while (maps.Count != 0) {
                Persistence.Schema.Map current = maps.Pop();
                string tableName = current.Table.Name;
                foreach (Persistence.Schema.Column column in current.Table.Columns) {
                    // Each column is aliased as Table_Column, for example [Person].[Name] as
                    // Person_Name. This keeps same-named columns from different tables in the
                    // hierarchy distinct in the result.
                    columnList.AppendFormat("\t[{0}].[{1}] as {0}_{1},\r\n", tableName, column.Name);
                    // Only primary key columns that this map itself maps become conditions. Each
                    // one is bound to the single key.KeyValue, so every key column receives that
                    // same value.
                    if (column.IsPrimaryKey && (current.ColumnMaps as List<Persistence.Schema.ColumnMap>).Find(cm => cm.Column.Equals(column)) != null) {
                        where.AppendFormat("and\t[{0}].[{1}] = @{0}_{1}\r\n", tableName, column.Name);
                        string parameterName = string.Format(CultureInfo.InvariantCulture, "@{0}_{1}", tableName, column.Name);
                        object value = key.KeyValue;
                        (result.Parameters as SqlParameterCollection).AddWithValue(parameterName, value);
                        // The DbType is set from the schema column, replacing whatever type
                        // AddWithValue inferred from the value.
                        result.Parameters[parameterName].DbType = column.ColumnType;
                    }
                }
                // The join to the next level comes from that level's BasedOnRelationship. A level
                // with no such relationship cannot be joined, so the method throws.
                if (maps.Count != 0) {
                    Persistence.Schema.Relationship relationship = maps.Peek().BasedOnRelationship;
                    if (relationship == null) {
                        throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.MissingBasedOnRelationship,
                            maps.Peek().Entity.EntityType.AssemblyQualifiedName);
                    }
                    // Inserting at index 0 prepends the join. If the stack pops A, B, C, the join
                    // for C ends up before the join for B in the from clause.
                    from.Insert(0, string.Format(CultureInfo.InvariantCulture, "join [{0}] on [{0}].[{1}] = [{2}].[{3}]\r\n",
                        relationship.Child.Name, relationship.ColumnJoin.ChildColumn.Name,
                        relationship.Parent.Name, relationship.ColumnJoin.ParentColumn.Name));
                }
            }
            // A length over 5 means at least one column was listed, and the trailing comma and
            // line break are cut. With no columns at all, the method returns null instead of a
            // command.
            if (columnList.Length > 5) {
                columnList.Remove(columnList.Length - 3, 3);
                // A length over 12 means at least one condition exists. Normally where[11] is the
                // tab after "and", so four characters are removed from index 7: the tab before
                // "and" and the word itself, leaving "where", a line break, then a tab and the
                // first comparison.
                if (where.Length > 12) {
                    where = where.Remove(7, where[11] == '\r' ? 6 : 4);
                }
                // The from clause starts at the table of the key's own map, followed by the joins.
                // The where text is used only if it is longer than its bare eight-character
                // prefix.
                result.CommandText = string.Format(CultureInfo.InvariantCulture,
                    "select\r\n{0}\r\nfrom\r\n    [{1}]\r\n{2}{3}",
                    columnList.ToString(), map.Table.Name, from.ToString(), where.Length > 9 ? where.ToString() : string.Empty);
                return result;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Creates and populates a <see cref="SqlCommand"/> to be used for fetching a <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObjectType">The <see cref="Type"/> of <see cref="BusinessObject"/> being fetched.</param>
        /// <returns>A populated <see cref="SqlCommand"/> command that can be executed as a fetchcommand.</returns>
        public override DbCommand CreateFetchCommand(Type businessObjectType) {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateFetchCommand",
                    "SqlPersistenceProvider"));
            }
            // Only the disposed check happens here. The rest is delegated to
            // CreateFetchCommandImpl, with null as the second argument and 1 as the third.
            return CreateFetchCommandImpl(businessObjectType, null, 1);
        }

        /// <summary>
        /// Creates and populates a <see cref="SqlCommand"/> to be used for updating the specified <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObjectType">The <see cref="Type"/> of <see cref="BusinessObject"/> being updated.</param>
        /// <param name="obj">The <see cref="BusinessObject"/> being updated.</param>
        /// <returns>A populated <see cref="SqlCommand"/> command that can be executed as an UpdateCommand.</returns>
        public override DbCommand CreateUpdateCommand(Type businessObjectType, BusinessObject obj) {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateUpdateCommand",
                    "SqlPersistenceProvider"));
            }
            if (businessObjectType == null) {
                throw new ArgumentNullException("businessObjectType");
            }
            // IsSubclassOf rejects BusinessObject itself as well as unrelated types, a check the
            // insert path does not make.
            if (!businessObjectType.IsSubclassOf(typeof(BusinessObject))) {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, global::Welrero.CommunicationCentre.Foundation.Properties.Resources.TypeNotBusinessObjectType,
                    businessObjectType.FullName));
            }
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (!businessObjectType.IsAssignableFrom(obj.GetType())) {
                throw new ArgumentException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.BusinessObjectDoesNotMatchTypeParameter);
            }
            SqlCommand result = null;
            // On a cache hit, a clone of the stored template is used and the schema is not
            // consulted.
            if (_updateCommands.ContainsKey(businessObjectType)) {
                result = _updateCommands[businessObjectType].Clone();
            } else {
                Persistence.Schema.Entity entity = Session.Schema.EntitySchema.FindEntity(businessObjectType);
                if (entity == null) {
                    throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoEntityForType,
                        businessObjectType.FullName);
                }
                Persistence.Schema.Map current = Session.Schema.FindMap(entity);
                if (current == null) {
                    throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoMapForType,
                        businessObjectType.FullName);
                }
                result = new SqlCommand();
                Stack<Persistence.Schema.Map> maps = Session.Schema.GetInheritanceStack(current);
                while (maps.Count > 0) {
                    StringBuilder set = new StringBuilder();
                    StringBuilder where = new StringBuilder();
                    Persistence.Schema.Map map = maps.Pop();
                    foreach (Persistence.Schema.Column column in map.Table.Columns) {
                        StringBuilder parameterName = new StringBuilder("@");
                        parameterName.Append(map.Entity.EntityType.Name);
                        // Passing false lets GetColumnMap follow relationships even for nullable
                        // columns, so the update covers columns that an insert of the same type
                        // would skip.
                        Persistence.Schema.ColumnMap columnMap = GetColumnMap(map, column, parameterName, false);
                        if (columnMap != null) {
                            parameterName.AppendFormat("__{0}", columnMap.Member.Name);
                            // Every resolved column is set, including primary key columns, using
                            // the same parameter name that the where clause refers to.
                            set.AppendFormat("\t[{0}].[{1}] = {2},\r\n",
                                map.Table.Name, column.Name, parameterName.ToString());
                            result.Parameters.Add(parameterName.ToString(), ((Sql.Schema.SqlColumn)column).SqlDbType).IsNullable = column.IsNullable;
                        }
                        // Key conditions reuse parameterName as GetColumnMap left it. The first
                        // condition has no prefix, and later ones are joined with a line break and
                        // "and", for example [T].[A] = @X__A followed by and [T].[B] = @X__B.
                        if (column.IsPrimaryKey) {
                            where.AppendFormat("{3}\t[{0}].[{1}] = {2}", map.Table.Name, column.Name, parameterName.ToString(), where.Length > 0 ? "\r\nand" : string.Empty);
                        }
                    }
                    if (set.Length > 3) {
                        set.Remove(set.Length - 3, 3);
                    }
                    // Each level's update statement is appended after the previous one, in pop
                    // order, within a single batch.
                    result.CommandText = result.CommandText + string.Format(CultureInfo.InvariantCulture,
                        "update\r\n    [{0}]\r\nset\r\n{1}\r\nwhere\r\n{2}\r\n\r\n",
                        map.Table.Name, set.ToString(), where.ToString());
                }
                // The built command is stored as the template, and the caller receives a clone of
                // it.
                _updateCommands.Add(businessObjectType, result);
                result = result.Clone();
            }
            PrepareCommand(result, obj);
            return result;
        }

        /// <summary>
        /// Finds the member that supplies a column's value, adding a segment to parameterName for
        /// each relationship crossed. A direct column map in the given map wins. Failing that, if
        /// the column is the parent side of the map's BasedOnRelationship, the base maps are
        /// searched upward. Otherwise, for updates or for non-nullable insert columns, foreign-key
        /// relationship maps are followed hop by hop. It returns null when nothing is found, and
        /// the callers then skip the column.
        /// </summary>
        private Persistence.Schema.ColumnMap GetColumnMap(Persistence.Schema.Map current, Persistence.Schema.Column column, StringBuilder parameterName, bool isInsert) {
            Persistence.Schema.ColumnMap result = current.GetColumnMapForColumn(column);
            if (result == null) {
                if (current.BasedOnRelationship != null &&
                    column.Equals(current.BasedOnRelationship.ColumnJoin.ParentColumn)) {
                    // The loop walks the base maps in step with their relationships. At each level
                    // it looks up the child column of the relationship that led there, then takes
                    // that level's own BasedOnRelationship for the next step.
                    Persistence.Schema.Map iterator = current.BasedOnMap;
                    Persistence.Schema.Relationship childRelationship = current.BasedOnRelationship;
                    for (; iterator != null; iterator = iterator.BasedOnMap) {
                        result = iterator.GetColumnMapForColumn(childRelationship.ColumnJoin.ChildColumn);
                        if (result != null) {
                            break;
                        }
                        childRelationship = iterator.BasedOnRelationship;
                    }
                } else if (!isInsert || !column.IsNullable) {
                    Persistence.Schema.Column iterator = column;
                    while (result == null) {
                        // On each hop, the method finds the relationship map for the current
                        // column, appends the parent member's name to the parameter name, and
                        // looks for the child column in the child's map. The loop ends with null
                        // when no relationship map exists for the column.
                        Persistence.Schema.RelationshipMap relationship = Session.Schema.FindRelationshipMap(iterator);
                        if (relationship == null) {
                            break;
                        }
                        parameterName.AppendFormat("__{0}", relationship.EntityRelationship.ParentMember.Name);
                        Persistence.Schema.Map map = Session.Schema.FindMap(relationship.Relationship.Child);
                        if (map == null) {
                            // A related table with no map throws PersistenceException naming the
                            // child entity's type.
                            throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoMapForType,
                                relationship.EntityRelationship.Child.EntityType.FullName);
                        }
                        iterator = relationship.Relationship.ColumnJoin.ChildColumn;
                        result = map.GetInheritedColumnMapForColumn(iterator);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates and populates a <see cref="SqlCommand"/> to be used for deleting the specified <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObjectType">The <see cref="Type"/> of <see cref="BusinessObject"/> being deleted.</param>
        /// <param name="obj">The <see cref="BusinessObject"/> being deleted.</param>
        /// <returns>A populated <see cref="SqlCommand"/> command that can be executed as a delete statement.</returns>
        public override DbCommand CreateDeleteCommand(Type businessObjectType, BusinessObject obj) {
            if (_isDisposed) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    global::Welrero.CommunicationCentre.Foundation.Properties.Resources.Disposed_Method,
                    "CreateDeleteCommand",
                    "SqlPersistenceProvider"));
            }
            if (businessObjectType == null) {
                throw new ArgumentNullException("businessObjectType");
            }
            // As in the update path, the type must strictly derive from BusinessObject.
            if (!businessObjectType.IsSubclassOf(typeof(BusinessObject))) {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, global::Welrero.CommunicationCentre.Foundation.Properties.Resources.TypeNotBusinessObjectType,
                    businessObjectType.FullName));
            }
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (!businessObjectType.IsAssignableFrom(obj.GetType())) {
                throw new ArgumentException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.BusinessObjectDoesNotMatchTypeParameter);
            }
            SqlCommand result = null;
            // On a cache hit, a clone of the stored template is used and the schema is not
            // consulted.
            if (_deleteCommands.ContainsKey(businessObjectType)) {
                result = _deleteCommands[businessObjectType].Clone();
            } else {
                Persistence.Schema.Entity entity = Session.Schema.EntitySchema.FindEntity(businessObjectType);
                if (entity == null) {
                    throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoEntityForType,
                        businessObjectType.FullName);
                }
                Persistence.Schema.Map current = Session.Schema.FindMap(entity);
                if (current == null) {
                    throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.NoMapForType,
                        businessObjectType.FullName);
                }
                result = new SqlCommand();
                Stack<Persistence.Schema.Map> maps = Session.Schema.GetInheritanceStack(current);
                while (maps.Count > 0) {
                    StringBuilder where = new StringBuilder();
                    Persistence.Schema.Map map = maps.Pop();
                    // Only primary key columns take part. Each one adds an "and"-prefixed
                    // condition and its parameter through ExpandWhereForColumn.
                    foreach (Persistence.Schema.Column column in map.Table.Columns.Where(c => c.IsPrimaryKey)) {
                        ExpandWhereForColumn(result, where, map, column);
                    }
                    // This cuts the leading "and" (three characters) of the first condition and
                    // leaves its tab. Later conditions keep their "and".
                    if (where.Length > 3) {
                        where.Remove(0, 3);
                    }
                    // Each statement is prepended, so the batch deletes in the reverse of the
                    // insert order. If the stack pops A then B, the insert runs A then B, and the
                    // delete runs B then A.
                    result.CommandText = string.Format(CultureInfo.InvariantCulture,
                        "delete from\r\n    [{0}]\r\nwhere\r\n{1}\r\n",
                        map.Table.Name, where.ToString()) + result.CommandText;
                }
                // The built command is stored as the template, and the caller receives a clone of
                // it.
                _deleteCommands.Add(businessObjectType, result);
                result = result.Clone();
            }
            PrepareCommand(result, obj);
            return result;
        }

        /// <summary>
        /// Appends one key condition and its parameter to a delete command. The member is found
        /// directly in the map, or, for the parent column of the map's BasedOnRelationship, by
        /// walking the base maps the same way GetColumnMap does. Relationship maps are never
        /// followed, so the parameter name is always @, the entity type name, two underscores and
        /// the member name. A key column with no member throws PersistenceException naming the
        /// table and the column.
        /// </summary>
        private static void ExpandWhereForColumn(SqlCommand result, StringBuilder where, Persistence.Schema.Map current, Persistence.Schema.Column column) {
            StringBuilder parameterName = new StringBuilder("@");
            parameterName.Append(current.Entity.EntityType.Name);
            Persistence.Schema.ColumnMap columnMap = current.GetColumnMapForColumn(column);
            if (columnMap == null && current.BasedOnRelationship != null &&
                column.Equals(current.BasedOnRelationship.ColumnJoin.ParentColumn)) {
                Persistence.Schema.Map iterator = current.BasedOnMap;
                Persistence.Schema.Relationship childRelationship = current.BasedOnRelationship;
                for (; iterator != null; iterator = iterator.BasedOnMap) {
                    columnMap = iterator.GetColumnMapForColumn(childRelationship.ColumnJoin.ChildColumn);
                    if (columnMap != null) {
                        break;
                    }
                    childRelationship = iterator.BasedOnRelationship;
                }
            }
            if (columnMap == null) {
                throw new PersistenceException(global::Welrero.CommunicationCentre.Foundation.Properties.Resources.ColumnNotMapped,
                    string.Format(CultureInfo.InvariantCulture, "{0}.[{1}]", current.Table.Name, column.Name));
            }
            parameterName.AppendFormat("__{0}", columnMap.Member.Name);
            where.AppendFormat("and\t[{0}].[{1}] = {2}\r\n", current.Table.Name, column.Name, parameterName.ToString());
            result.Parameters.Add(parameterName.ToString(), ((Sql.Schema.SqlColumn)column).SqlDbType).IsNullable = column.IsNullable;
        }
    }
}
