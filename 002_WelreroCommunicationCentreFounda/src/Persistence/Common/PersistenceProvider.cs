/*
 * Abstract base for persistence providers: subclasses supply the connection, the database-specific
 * commands, the relational schema and a builder per business object type, while this class runs
 * the commands and turns result rows into business objects. A command from a subclass goes into
 * BuildObjectFromCommand or BuildAllObjectsFromCommand. These open its connection, retrying once
 * with a fresh connection from CreateConnection. They then run a reader that closes the connection
 * when disposed and hand each row to the builder from GetBusinessObjectBuilder. When caching is
 * requested, a row whose key matches an object already in the session's identity map yields that
 * existing instance instead of a new one. The session given to the constructor supplies that
 * identity map and the mapping schema, and PersistenceProviderFactory sets ConnectionString after
 * construction.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Collections.ObjectModel;
using System.Linq;
using System;

using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Query;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Common
{
    /// <summary>
    /// The base class for all concrete persistence provider implementations.
    /// A persistence provider is responsible for creation the commands that 
    /// fetch and persist data.  Database specific syntax is handled by
    /// the sub classes.
    /// </summary>
    public abstract class PersistenceProvider
    {
        public abstract RelationalSchema RelationalSchema
        {
            get;
        }

        public abstract RelationalSchema RefreshRelationalSchema();

        /// <summary>
        /// Besides subclass use, the base class calls this to replace a command's connection when
        /// opening it fails, and calls Open on the result right away, so it should hand back a
        /// connection that is not yet open.
        /// </summary>
        public abstract DbConnection CreateConnection();

        public abstract DbCommand CreateInsertCommand(Type businessObjectType, BusinessObject obj);

        public abstract DbCommand CreateFetchCommand(Type businessObjectType);

        public abstract DbCommand CreateFetchCommand(ObjectKey key);
            
        public abstract DbCommand CreateFetchCommand(Expression searchCriteria);

        public abstract DbCommand CreateFetchAllCommand(Type businessObjectType);

        public abstract DbCommand CreateFetchAllCommand(Type businessObjectType, int maxResults);

        public abstract DbCommand CreateFetchAllCommand(Expression searchCriteria);

        public abstract DbCommand CreateFetchAllCommand(Expression searchCriteria, int maxResults);

        public abstract DbCommand CreateFetchAllCommand(BusinessObject obj, Member relationalMember, Map map);

        public abstract DbCommand CreateFetchAllCommand(BusinessObject obj, Member relationalMember, Map map, int maxResults);

        public abstract DbCommand CreateUpdateCommand(Type businessObjectType, BusinessObject obj);

        public abstract DbCommand CreateDeleteCommand(Type businessObjectType, BusinessObject obj);

        /// <summary>
        /// Build a BusinessObjectRecord which is used to build
        /// and store current persistence state of the BusinessObject data.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public abstract BusinessObjectRecord BuildValueRecord(BusinessObject obj);

        public abstract DbCommand CreateCountCommand(Expression expression);

        public abstract BusinessObjectReader<TBusinessObject> ExecuteReader<TBusinessObject>(Expression expression) where TBusinessObject : BusinessObject;

        public abstract BusinessObjectReader<TBusinessObject> ExecuteReader<TBusinessObject>(Expression expression, int pageIndex, int pageSize) where TBusinessObject : BusinessObject;

        /// <summary>
        /// Called once per build call by the cache-aware paths; the builder reads both the object
        /// key and the full object from the current reader row.
        /// </summary>
        public abstract BusinessObjectBuilder GetBusinessObjectBuilder(Type businessObjectType);

        public abstract bool CheckManyToManyIsDirty(BusinessObject obj, Member member);

        public abstract DbCommand CreateInsertCommand(Member member, ObjectKey objectKey, ObjectKey foreignKey);

        public abstract DbCommand CreateDeleteCommand(Member member, ObjectKey objectKey, Collection<ObjectKey> foreignKeysToKeep);

        public abstract DbCommand CreateViewCommand(Expression expression);

        public abstract DbCommand CreateViewCommand(Expression expression, int maxResults);

        public abstract DbCommand CreateViewCommand(Expression expression, int pageIndex, int pageSize, ref int count);

        public abstract DbCommand CreateViewCommand(Expression expression, string viewName);

        public abstract DbCommand CreateViewCommand(Expression expression, string viewName, int maxResults, Guid administrationId);

        public abstract DbCommand CreateApplyViewCommand(Guid businessObjectId, string viewName, Guid administrationId);

        /// <summary>
        /// Create a provider tied to a session.  The provider will
        /// be assigned a connection string by the PersistenceProviderFactory.
        /// </summary>
        /// <param name="session"></param>
        protected PersistenceProvider(Session session)
        {
            // The session is kept for later: its context's identity map backs the cache lookups
            // and its schema drives key-manager mapping.
            Session = session;
        }

        protected Session Session
        {
            get;
            set;
        }

        /// <summary>
        /// Filled in by PersistenceProviderFactory.GetProvider only after the constructor returns,
        /// so it is still null while a subclass constructor runs.
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Builds at most one object: only the first row is read, any further rows are ignored, and
        /// null comes back when the query returns no rows. The whole call runs under a static lock,
        /// and the command is disposed on every exit path, so callers must not reuse it.
        /// </summary>
        public virtual BusinessObject BuildObjectFromCommand(Type businessObjectType, DbCommand command,
                                                             bool useCache)
        {
            lock (_syncRoot)
            {
                using (command)
                {
                    command.CommandTimeout = Settings.Default.CommandTimeout;
                    // Any state other than Open triggers an open attempt. If that attempt throws,
                    // the connection is swapped for one from CreateConnection and opened once
                    // more, and a second failure propagates to the caller.
                    if (command.Connection.State != ConnectionState.Open)
                    {
                        try
                        {
                            command.Connection.Open();
                        }
                        catch
                        {
                            //set a new connection to get around poisoned connections in the connection pool.
                            command.Connection = CreateConnection();
                            command.Connection.Open();
                        }
                    }

                    // CloseConnection makes disposing the reader close the connection, so the
                    // connection is released even though only the command and reader are disposed
                    // explicitly.
                    using (var reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        // HasRows guards the empty result; Read must still be called to move onto
                        // the first row before the builder reads any column values.
                        if (reader.HasRows && reader.Read())
                            return BuildObjectFromReader(businessObjectType, reader, useCache);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the single-object version, this method takes no lock. It returns an empty
        /// collection when the query yields no rows; otherwise it holds one element per row in
        /// reader order.
        /// </summary>
        public virtual Collection<BusinessObject> BuildAllObjectsFromCommand(Type businessObjectType, DbCommand command,
                                                                             bool useCache)
        {
            bool commandTimeOutDetermined;

            var result = new Collection<BusinessObject>();
            using (command)
            {
                try
                {
                    command.CommandTimeout = Settings.Default.CommandTimeout;
                }
                catch (SettingsPropertyNotFoundException)
                {
                    commandTimeOutDetermined = false;

                    //the command keeps its default timeout; once the settings are loaded, which might be a little
                    //bit late, a few repetitions of using the persistance provider afterward will have determined them
                    Settings.Default.SettingsLoaded += (sender, e) =>
                                                           {
                                                               command.CommandTimeout = Settings.Default.CommandTimeout;
                                                               commandTimeOutDetermined = true;
                                                           };
                }

                if (command.Connection.State != ConnectionState.Open)
                {
                    try
                    {
                        command.Connection.Open();
                    }
                    catch
                    {
                        //set a new connection to get around poisoned connections in the connection pool.
                        command.Connection = CreateConnection();
                        command.Connection.Open();
                    }
                }

                using (var reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (reader.HasRows)
                    {
                        // The builder and the identity-map collection are fetched once per call
                        // instead of per row. With useCache false the cache stays null, and every
                        // row yields a newly built object.
                        var builder = GetBusinessObjectBuilder(businessObjectType);
                        var cachedObjects = useCache ? this.Session.Context.IdentityMap.GetBusinessObjects(businessObjectType) : null;
                        while (reader.Read())
                        {
                            result.Add(BuildObjectFromReader(builder, reader, cachedObjects));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does not call Read itself, so the caller's reader must already be positioned on a row;
        /// it builds from that row only.
        /// </summary>
        public virtual BusinessObject BuildObjectFromReader(Type businessObjectType, DbDataReader reader, bool useCache)
        {
            var builder = GetBusinessObjectBuilder(businessObjectType);
            var cachedObjects = useCache ? this.Session.Context.IdentityMap.GetBusinessObjects(businessObjectType) : null;

            return BuildObjectFromReader(builder, reader, cachedObjects);
        }

        private static BusinessObject BuildObjectFromReader(BusinessObjectBuilder builder, DbDataReader reader,
                                                            Collection<BusinessObject> cache)
        {
            // A null or empty cache skips key building entirely. Example: with three cached
            // objects, the key read from the row is cast to Guid and compared with each cached Id
            // in turn. The first match is returned and nothing new is built, so the key value must
            // be a Guid for the cast to succeed.
            if (cache != null && cache.Count > 0)
            {
                ObjectKey key = builder.BuildObjectKey(reader);
                var result = cache.FirstOrDefault(b => b.Id.Equals((Guid)key.KeyValue));
                if (result != null)
                    return result;
            }

            return builder.BuildBusinessObject(reader);
        }

        /// <summary>
        /// Fills each to-one key manager of objInfo from the current row: it reads the join column,
        /// writes that value into record and, when the referenced object is already in the session
        /// context, links result to that instance. To-many managers are skipped.
        /// </summary>
        private void SetKeyManagers(ObjectInfo objInfo, DbDataReader reader, BusinessObjectRecord record,
                                    BusinessObject result)
        {
            MappingSchema schema = Session.Schema;
            var context = Session.Context;
            foreach (ObjectKeyManager manager in objInfo.Managers)
            {
                Member member = manager.RelationalMember;

                // Recall that key managers perform double duty: retrieving
                // relational property keys and managing collection navigation
                // keys - which are not used this way.
                if (!manager.IsToMany)
                {
                    // Since this is a property key, we can just look up column 
                    // values in the current data reader.
                    RelationshipMap relationshipMap = schema.FindRelationshipMap(member);
                    // A to-one member with no relationship map is treated as a mapping error, so
                    // the method throws instead of skipping that manager.
                    if (relationshipMap == null)
                    {
                        throw new MappingSchemaException("Missing required RelationshipMap for relational member {0}.{1}",
                                                         member.DeclaringType.Name, member.Name);
                    }

                    // Direction decides all three lookups. For a parent-side member, the foreign
                    // entity is the child, its key member comes from the child column mapping, and
                    // the value is read from this row's parent column. For a child-side member,
                    // each side flips.
                    Entity foreignEntity = member.IsParentSide
                                               ? relationshipMap.EntityRelationship.Child
                                               : relationshipMap.EntityRelationship.Parent;
                    var foreignKey = new ObjectKey(foreignEntity);
                    Member foreignKeyMember =
                        schema.FindMap(foreignEntity)
                              .GetInheritedColumnMapForColumn(member.IsParentSide
                                                                  ? relationshipMap.Relationship.ColumnJoin.ChildColumn
                                                                  : relationshipMap.Relationship.ColumnJoin.
                                                                                        ParentColumn).Member;
                    object foreignKeyValue = reader[member.IsParentSide
                                                        ? relationshipMap.Relationship.ColumnJoin.ParentColumn.Name
                                                        : relationshipMap.Relationship.ColumnJoin.ChildColumn.Name];
                    // The read value becomes the foreign key's value only when the joined column
                    // maps to the foreign entity's key member. Otherwise the key stays without a
                    // value, while the record still receives the raw column value below.
                    if (foreignKey.KeyMember.Equals(foreignKeyMember))
                    {
                        // NOTE: this is very important for the business logic - the key
                        // value that we assign in the member's data record could be
                        // incorrect.
                        foreignKey.KeyValue = foreignKeyValue;
                    }

                    // NOTE: set record value must be compatible with column mappings - these
                    // values will be placed back in the data reader to create a new BusinessObjectKey.
                    string columnName = member.Alias ?? member.Name;
                    // Record entries are keyed by alias when there is one, otherwise by member
                    // name. An existing entry is overwritten, so a repeated call does not add a
                    // second entry.
                    if (record.ContainsKey(columnName))
                    {
                        record[columnName] = foreignKeyValue;
                    }
                    else
                    {
                        record.Add(columnName, foreignKeyValue, ConversionOptions.None);
                    }

                    // Check the context.  If an object already exists in the context,
                    // we want to use it directly (else we would have two different instances - neither are
                    // desirable).
                    BusinessObject foreignObject = context.GetBusinessObject(foreignKey);
                    // When the context already holds the object, the manager takes the key
                    // registered in the identity map for that instance rather than the freshly
                    // built one. Hidden members get only the key. Lazy-loadable members receive
                    // the object through their IValueHolder, and nothing is set when the field
                    // holds no holder. Other members are set directly, with local-time conversion
                    // when the member asks for it.
                    if (foreignObject != null)
                    {
                        manager.ForeignKey = context.IdentityMap[foreignObject].ObjectKey;
                        if (!member.IsHidden)
                        {
                            if (member.IsLazyLoadable)
                            {
                                // lazy-loadables are never subject to tz conversion.
                                var valueHolder = member.MemberInfo.GetValue(result) as IValueHolder;
                                if (valueHolder != null)
                                    valueHolder.Value = foreignObject;
                            }
                            else
                            {
                                member.MemberInfo.SetValue(result, foreignObject,
                                                           member.ConvertToLocalTime
                                                               ? ConversionOptions.ConvertDateTimeOffsetToLocalTime
                                                               : ConversionOptions.None);
                            }
                        }
                    }
                    else
                    {
                        // No instance is linked here; the manager keeps the newly built key, whose
                        // value may be unset as described above.
                        manager.ForeignKey = foreignKey;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every provider instance in the process, and
        /// BuildObjectFromCommand calls are serialized across all sessions.
        /// </summary>
        private static readonly object _syncRoot = new object();
    }
}
