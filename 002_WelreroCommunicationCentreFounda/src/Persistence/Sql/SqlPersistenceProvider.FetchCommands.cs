/*
 * Builds SQL Server fetch commands and value records for business objects in the persistence
 * session. The public entry points check disposal and arguments, then hand off to
 * CreateFetchCommandImpl. That method registers the criteria in an expression tree that maps each
 * expression to a table alias. CreateFetchCommandFromType and ExpandFetchCommand then emit aliased
 * columns and left joins across the inheritance chain, after which where, transience and order-by
 * text are added. The related-object overload builds columns the same way but filters on one key
 * parameter. BuildValueRecord walks every member of an object's entity and stores values converted
 * to column types, keyed by alias or name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable
    {
        /// <summary>
        /// Builds a command for a single match by passing a limit of one, which
        /// CreateFetchCommandImpl formats as "select top 1". The criteria must come from an
        /// ExpressionBuilder whose QueryType is set, because that type selects the map and the base
        /// table.
        /// </summary>
        public override DbCommand CreateFetchCommand(Expression searchCriteria)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  Resources.Disposed_Method,
                                                                  "CreateFetchCommand",
                                                                  "SqlPersistenceProvider"));
            }

            if (searchCriteria == null)
            {
                throw new ArgumentNullException("searchCriteria");
            }

            if ((searchCriteria.Builder == null) || (searchCriteria.Builder.QueryType == null))
            {
                throw new ArgumentException(
                    "searchCriteria is invalid: it was either not built with an ExpressionBuilder or the QueryType property of the Builder is not set",
                    "searchCriteria");
            }

            return CreateFetchCommandImpl(searchCriteria.Builder.QueryType, searchCriteria, 1);
        }

        /// <summary>
        /// A limit of -1 means no top clause.
        /// </summary>
        public override DbCommand CreateFetchAllCommand(Type businessObjectType)
        {
            return CreateFetchAllCommand(businessObjectType, -1);
        }

        /// <summary>
        /// Selects every row of the type's map with no filter. CreateFetchCommandImpl omits the top
        /// clause whenever maxResults is below 1, so both 0 and negative values mean unlimited.
        /// </summary>
        public override DbCommand CreateFetchAllCommand(Type businessObjectType, int maxResults)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  Resources.Disposed_Method,
                                                                  "CreateFetchAllCommand",
                                                                  "SqlPersistenceProvider"));
            }


            return CreateFetchCommandImpl(businessObjectType, null, maxResults);
        }

        public override DbCommand CreateFetchAllCommand(Expression searchCriteria)
        {
            return CreateFetchAllCommand(searchCriteria, -1);
        }

        /// <summary>
        /// Performs the same checks as CreateFetchCommand but passes the caller's limit through
        /// unchanged.
        /// </summary>
        public override DbCommand CreateFetchAllCommand(Expression searchCriteria, int maxResults)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  Resources.Disposed_Method,
                                                                  "CreateFetchAllCommand",
                                                                  "SqlPersistenceProvider"));
            }

            if (searchCriteria == null)
            {
                throw new ArgumentNullException("searchCriteria");
            }

            if ((searchCriteria.Builder == null) || (searchCriteria.Builder.QueryType == null))
            {
                throw new ArgumentException(
                    "searchCriteria is invalid: it was either not built with an ExpressionBuilder or the QueryType property of the Builder is not set",
                    "searchCriteria");
            }

            return CreateFetchCommandImpl(searchCriteria.Builder.QueryType, searchCriteria, maxResults);
        }

        public override DbCommand CreateFetchAllCommand(BusinessObject obj, Member relationalMember, Map map)
        {
            return CreateFetchAllCommand(obj, relationalMember, map, -1);
        }

        /// <summary>
        /// Selects the objects reached from obj through relationalMember, filtered by one parameter
        /// that holds obj's key value. Unlike CreateFetchCommandImpl, any maxResults of zero or
        /// more produces a top clause here, so 0 yields "top 0".
        /// </summary>
        public override DbCommand CreateFetchAllCommand(BusinessObject obj, Member relationalMember, Map map,
                                                        int maxResults)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  Resources.Disposed_Method,
                                                                  "CreateFetchAllCommand",
                                                                  "SqlPersistenceProvider"));
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (relationalMember == null)
            {
                throw new ArgumentNullException("relationalMember");
            }

            if (!relationalMember.IsRelational)
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                                                          Resources.SessionFetchRelatedBusinessObjectsMemberNotRelational,
                                                          relationalMember.Name), "relationalMember");
            }

            // The member must be declared on obj's type or on one of its bases, because its key
            // column value is read from obj further down.
            if (!relationalMember.DeclaringType.IsAssignableFrom(obj.GetType()))
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                                                          Resources.
                                                              SessionFetchRelatedBusinessObjectsObjDoesNotDefineMember,
                                                          obj.GetType().FullName, relationalMember.Name),
                                            "relationalMember");
            }

            StringBuilder selectStmt = new StringBuilder();
            Collection<string> joinParts = new Collection<string>();
            StringBuilder wherePart;
            using (ExpressionBuilder expBldr = new ExpressionBuilder())
            {
                expBldr.QueryType = map.Entity.EntityType; //NEED to do this so that subentity maps are the same as parent
                expBldr.Initialize(Session);
                // A fresh tree seeded with the builder under the table name gives
                // CreateFetchCommandFromType an alias dictionary to fill. The builder is disposed
                // once the columns and joins are collected.
                Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree =
                    new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();
                Helper.UpdateExpressionTree(expressionTree, expBldr, map.Table.Name);
                CreateFetchCommandFromType(map, map.Table.Name, selectStmt, joinParts, expressionTree);
            }

            // In this overload the inheritance joins, not conditions, are placed before the where
            // keyword. DetermineKeyTableAndColumns receives this builder and may append more text
            // to it.
            wherePart = new StringBuilder();
            foreach (string join in joinParts)
            {
                wherePart.AppendLine(join);
            }

            RelationshipMap relationalMap =
                Session.Schema.FindRelationshipMapByObjectRelationship(relationalMember.EntityRelationship.Name);
            if (relationalMap == null)
            {
                throw new PersistenceException(Resources.MissingRelationshipMap,
                                               new object[] {relationalMember.Name});
            }

            Column propertyColumn;
            Column fkColumn;
            // Returns the table alias to filter on. It also outputs the column compared against
            // the parameter and the foreign key column whose value is read from obj.
            var keyTable = Helper.DetermineKeyTableAndColumns(relationalMember, wherePart, relationalMap,
                                                              out propertyColumn, out fkColumn);
            // For example, key table "Order" and column "CustomerId" give "@Order_CustomerId".
            string paramName = String.Format(CultureInfo.InvariantCulture, "@{0}_{1}", keyTable, propertyColumn.Name);
            SqlCommand cmd = CreateConnection().CreateCommand() as SqlCommand;
            // Removing the last three characters drops the trailing ",\r\n" that
            // ExpandFetchCommand writes after the final column.
            cmd.CommandText = String.Format(CultureInfo.InvariantCulture,
                                            "select{0}\r\n{1}\r\nfrom\r\n    [{2}]\r\n{3}where\r\n	[{4}].[{5}] = {6}",
                                            maxResults < 0 ? String.Empty : " top " + maxResults,
                                            selectStmt.Remove(selectStmt.Length - 3, 3), map.Table.Name, wherePart, keyTable,
                                            propertyColumn.Name, paramName);

            // The parameter value comes from the member mapped to fkColumn on the declaring
            // entity's map, searched through inherited maps. An unmapped column throws
            // PersistenceException naming the table and column.
            Map declarerMap = Session.Schema.FindMap(relationalMember.DeclaringEntity);
            ColumnMap keyColumnMap = declarerMap.GetInheritedColumnMapForColumn(fkColumn);
            if (keyColumnMap == null)
            {
                throw new PersistenceException(Resources.ColumnNotMapped,
                                               new object[] {declarerMap.Table.Name + "." + fkColumn.Name});
            }

            cmd.Parameters.AddWithValue(paramName,
                                        keyColumnMap.Member.MemberInfo.GetValue(obj));
            return cmd;
        }

        /// <summary>
        /// Builds a record of obj's current values keyed by column alias or name. obj must be in
        /// the session's identity map with non-null object info, because relational members read
        /// their key managers from that info; otherwise a ContextException is thrown.
        /// </summary>
        public override BusinessObjectRecord BuildValueRecord(BusinessObject obj)
        {
            if (_isDisposed)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  Resources.Disposed_Method,
                                                                  "BuildValueRecord",
                                                                  "SqlPersistenceProvider"));
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            ObjectInfo info = null;
            if (Session.Context.IdentityMap.Contains(obj))
            {
                if ((info = Session.Context.IdentityMap[obj]) != null)
                {
                    // Found it, we are good - so don't throw
                }
                else
                {
                    throw new ContextException(
                        string.Format(CultureInfo.CurrentUICulture,
                                      "BusinessObject '{0}' not found! Make sure the BusinessObject is registered with the Session before attempting to perform persistence operations on it.",
                                      obj));
                }
            }
            else
            {
                throw new ContextException(
                    string.Format(CultureInfo.CurrentUICulture,
                                  "BusinessObject '{0}' not found! Make sure the BusinessObject is registered with the Session before attempting to perform persistence operations on it.",
                                  obj));
            }

            BusinessObjectRecord valueRecord = new BusinessObjectRecord();
            Entity entity = Session.Schema.EntitySchema.FindEntity(obj.GetType());
            var mapping = Session.Schema.FindMap(entity);

            // Each member adds or overwrites at most one entry, and members that map to nothing
            // are skipped.
            entity.AllMembers.ForEach(member => AddMemberToValueRecord(valueRecord, member, obj, info, mapping));

            return valueRecord;
        }

        /// <summary>
        /// Writes one member's value into the record, converted to its column's type. Each write
        /// replaces an existing entry with the same key rather than adding a second one. Relational
        /// members contribute only for to-one relationships that have a key manager; to-many and
        /// unmanaged members write nothing.
        /// </summary>
        private void AddMemberToValueRecord(BusinessObjectRecord valueRecord, Member member, BusinessObject obj, ObjectInfo info, Map mapping) 
        {
            string memberColumnName = member.Alias ?? member.Name;
            // Local-time conversion applies to plain column values and foreign key values. It does
            // not apply to ids taken from loaded related objects or to nulls.
            var options = member.ConvertToLocalTime ? ConversionOptions.ConvertToLocalTime : ConversionOptions.None;
            if (member.IsRelational)
            {
                var keyManager = info[member.Name];
                if (keyManager != null && !keyManager.IsToMany)
                {
                    var relationshipMap = Session.Schema.FindRelationshipMap(member);
                    // The foreign key column's type decides how key values are transformed. Which
                    // side of the column join holds that key depends on whether the member is on
                    // the parent side.
                    var fkColumn = member.IsParentSide
                                       ? relationshipMap.Relationship.ColumnJoin.ParentColumn
                                       : relationshipMap.Relationship.ColumnJoin.ChildColumn;

                    // For lazy members the value holder is checked first. No holder means a null
                    // key, and a loaded holder supplies the related object's Id, or null when it
                    // holds no business object. An unloaded holder falls through to the key
                    // manager's foreign key.
                    if (member.IsLazyLoadable)
                    {
                        IValueHolder lazyLoader = (member.ValueHolderField.GetValue(obj) as IValueHolder);

                        if (lazyLoader == null)
                        {
                            if (valueRecord.ContainsKey(memberColumnName))
                            {
                                valueRecord[memberColumnName] = DBNull.Value;
                            }
                            else
                            {
                                valueRecord.Add(memberColumnName, DBNull.Value, ConversionOptions.None);
                            }

                            return;
                        }

                        if (lazyLoader.LazyLoaded)
                        {
                            BusinessObject underlying = lazyLoader.UnderlyingValue as BusinessObject;
                            if (underlying != null)
                            {
                                if (valueRecord.ContainsKey(memberColumnName))
                                {
                                    valueRecord[memberColumnName] = underlying.Id.Transform(fkColumn.ColumnType,
                                                                                            ConversionOptions.None);
                                }
                                else
                                {
                                    valueRecord.Add(memberColumnName,
                                                    underlying.Id.Transform(fkColumn.ColumnType,
                                                                            ConversionOptions.None),
                                                    ConversionOptions.None);
                                }
                            }
                            else
                            {
                                if (valueRecord.ContainsKey(memberColumnName))
                                {
                                    valueRecord[memberColumnName] = DBNull.Value;
                                }
                                else
                                {
                                    valueRecord.Add(memberColumnName, DBNull.Value, ConversionOptions.None);
                                }
                            }

                            return;
                        }
                    }

                    // Without a foreign key the column is set to null. With one, the value is
                    // written only when its key member equals the key member of the linked
                    // member's declaring entity; any other key member leaves the column unwritten.
                    if (keyManager.ForeignKey == null)
                    {
                        if (valueRecord.ContainsKey(memberColumnName))
                        {
                            valueRecord[memberColumnName] = DBNull.Value;
                        }
                        else
                        {
                            valueRecord.Add(memberColumnName, DBNull.Value, ConversionOptions.None);
                        }
                    }
                    else if (keyManager.ForeignKey.KeyMember.Equals(member.LinkedMember.DeclaringEntity.KeyMember))
                    {
                        if (valueRecord.ContainsKey(memberColumnName))
                        {
                            valueRecord[memberColumnName] = keyManager.ForeignKey.KeyValue.Transform(
                                fkColumn.ColumnType, options);
                        }
                        else
                        {
                            valueRecord.Add(memberColumnName,
                                            keyManager.ForeignKey.KeyValue.Transform(fkColumn.ColumnType, options), options);
                        }
                    }
                }
            }
            else
            {
                // Plain members are written only when the entity's map, including inherited maps,
                // has a column for them.
                ColumnMap columnMap = mapping.GetInheritedColumnMapForMember(member);
                if (columnMap != null)
                {
                    if (valueRecord.ContainsKey(memberColumnName))
                    {
                        valueRecord[memberColumnName] = member.MemberInfo.GetValue(obj).
                            Transform(columnMap.Column.ColumnType, options);
                    }
                    else
                    {
                        valueRecord.Add(memberColumnName, member.MemberInfo.GetValue(obj)
                            .Transform(columnMap.Column.ColumnType, options),
                                        options);
                    }
                }
            }
        }

        /// <summary>
        /// Shared builder for both single and list fetches. It resolves the type's map and collects
        /// column text, join parts, where text and parameters. It then formats them as "select [top
        /// n] columns from [table] [alias] joins where". It returns null when no column text was
        /// produced. When criteria are null it creates a default ExpressionBuilder, which is
        /// disposed on both return paths.
        /// </summary>
        private SqlCommand CreateFetchCommandImpl(Type type, Expression searchCriteria, int maxResults)
        {
            StringBuilder selectStmt = new StringBuilder();
            Collection<string> joinParts = new Collection<string>();
            // The where text starts with an eight-character header: "where", CRLF and a tab. The
            // later length checks of 8 and 12 count from this header.
            StringBuilder wherePart = new StringBuilder("where\r\n	");
            Dictionary<string, object> commandParameters = new Dictionary<string, object>();
            Entity entity = Session.Schema.EntitySchema.FindEntity(type);
            Map map = Session.Schema.FindMap(entity);
            if (map == null)
            {
                throw new PersistenceException("Missing required Map for '{0}'", new object[] {type.AssemblyQualifiedName});
            }

            string aliasName = map.Table.Name;
            // Maps each expression to its alias and to a dictionary from map to table alias. The
            // helpers share this tree, so columns, joins and conditions all use the same aliases.
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree =
                new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();
            ExpressionBuilder defaultBuilder = null;
            if (searchCriteria == null)
            {
                // Without criteria, a builder for the type stands in so that the alias lookup in
                // CreateFetchCommandFromType still finds an entry. No where or order text is built
                // in this case.
                searchCriteria = defaultBuilder = new ExpressionBuilder();
                searchCriteria.Builder.QueryType = type;
                searchCriteria.Initialize(Session);
                aliasName = Helper.UpdateExpressionTree(expressionTree, searchCriteria, aliasName).First;
                aliasName = CreateFetchCommandFromType(map, aliasName, selectStmt, joinParts, expressionTree);
            }
            else
            {
                SelectExpression selectExpression = searchCriteria as SelectExpression;
                // Both the criteria and its builder are registered. The pair returned for the
                // builder is pointed at the criteria's alias dictionary, so both resolve maps to
                // the same aliases.
                Pair<string, Dictionary<Map, string>> updateParts = Helper.UpdateExpressionTree(expressionTree, searchCriteria, aliasName);
                aliasName = updateParts.First;
                Helper.UpdateExpressionTree(expressionTree,
                                           searchCriteria.Builder, aliasName).Second = updateParts.Second;

                aliasName = CreateFetchCommandFromType(map, aliasName, selectStmt, joinParts, expressionTree);
                // Select expressions go directly to their own where builder with no alias path;
                // all others go through BuildWherePart's dispatch.
                if (selectExpression != null)
                {
                    BuildWherePartForSelectExpression(
                        selectExpression,
                        null,
                        wherePart, commandParameters, joinParts, expressionTree);
                }
                else
                {
                    BuildWherePart(searchCriteria, aliasName, wherePart, commandParameters,
                                   joinParts, expressionTree);
                }

                // Transience conditions and the order-by part are added after the main conditions
                // and write into the same builders.
                ExpandWhereForTransience(searchCriteria, wherePart, commandParameters, expressionTree);

                BuildOrderByPart(searchCriteria as OrderExpression, aliasName, joinParts, selectStmt, wherePart,
                                 commandParameters, expressionTree);
            }

            // Every column line is longer than five characters, so a shorter select means no
            // columns were emitted.
            if (selectStmt.Length > 5)
            {
                // Drops the ",\r\n" written after the final column.
                selectStmt.Remove(selectStmt.Length - 3, 3);

                SqlCommand fetchCommand = CreateConnection().CreateCommand() as SqlCommand;
                StringBuilder joins = new StringBuilder();
                // Join parts containing "join" go into the from clause. Every other part is
                // treated as a condition and appended to the where text, prefixed with the literal
                // "$$%%$$", a line break and "and".
                foreach (string joinPart in joinParts)
                {
                    if (joinPart.Contains("join"))
                    {
                        joins.AppendLine(joinPart);
                    }
                    else
                    {
                        wherePart.AppendLine("$$%%$$\r\nand" + joinPart);
                    }
                }

                // The base table alias is read from the criteria entry's alias dictionary for the
                // root map, which CreateFetchCommandFromType filled.
                string baseTable = Helper.UpdateExpressionTree(expressionTree,
                                                               searchCriteria, aliasName).Second[map];
                // Removes characters directly after "where\r\n": six when index 11 holds a
                // carriage return, otherwise four. For example, "where\r\n\tand\r\n[a].[b] = @p"
                // loses the tab, the "and" and the line break, leaving "where\r\n[a].[b] = @p".
                if (wherePart.Length > 12)
                {
                    wherePart = wherePart.Remove(7, wherePart[11] == '\r' ? 6 : 4);
                }

                // A where part of eight characters or fewer holds only the header and is left out.
                // A maxResults below 1 selects the format without top.
                fetchCommand.CommandText = String.Format(CultureInfo.InvariantCulture,
                                                         maxResults < 1
                                                             ? "select\r\n{0}\r\nfrom\r\n    [{1}] [{2}]\r\n{3}{4}"
                                                             : "select top {5}\r\n{0}\r\nfrom\r\n    [{1}] [{2}]\r\n{3}{4}",
                                                         selectStmt.ToString(), map.Table.Name,
                                                         baseTable, joins.ToString(),
                                                         wherePart.Length > 8 ? wherePart.ToString() : string.Empty,
                                                         maxResults);
                // Only parameters whose name occurs in the final command text, found by plain
                // substring search, are attached.
                foreach (string paramName in commandParameters.Keys)
                {
                    if (fetchCommand.CommandText.Contains(paramName))
                    {
                        fetchCommand.Parameters.AddWithValue(paramName, commandParameters[paramName]);
                    }
                }

                if (defaultBuilder != null)
                {
                    defaultBuilder.Dispose();
                }

                return fetchCommand;
            }
            else
            {
                if (defaultBuilder != null)
                {
                    defaultBuilder.Dispose();
                }

                return null;
            }
        }

        /// <summary>
        /// Emits columns and left joins for the map and every map in its inheritance stack, and
        /// returns the alias used for the map itself. The alias dictionary comes from the tree
        /// entry whose alias equals criterionPath, excluding select expressions. Failing that, it
        /// comes from the ExpressionBuilder entry for the same entity, and with neither it throws.
        /// </summary>
        private string CreateFetchCommandFromType(Map map, string criterionPath, StringBuilder columns,
                                                         Collection<string> joins,
                                                         Dictionary<Expression, Pair<string, Dictionary<Map, string>>>
                                                             expressionTree)
        {
            Stack<Map> mapStack = Session.Schema.GetInheritanceStack(map);
            Dictionary<Map, string> aliasMap = null;
            var aliasEntry =
                expressionTree.FirstOrDefault(
                    kvp => kvp.Value.First == criterionPath && !(kvp.Key is SelectExpression));
            if (aliasEntry.Value != null)
            {
                aliasMap = aliasEntry.Value.Second;
            }
            else
            {
                aliasEntry = expressionTree.FirstOrDefault(
                    kvp => kvp.Key is ExpressionBuilder && (kvp.Key as ExpressionBuilder).Entity.Equals(map.Entity));

                if (aliasEntry.Value == null)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                        Resources.CannotFindAliasMap,
                        map.Entity.EntityType.Name));
                }

                aliasMap = aliasEntry.Value.Second;
            }

            string origCriterionPath = criterionPath;
            // A map without an alias gets one. It is the table name when the path is empty and the
            // path itself when that already equals the table name. Otherwise it is the path plus
            // "_this", so path "Customer" for table "Person" becomes "Customer_this".
            if (!aliasMap.ContainsKey(map))
            {
                if (String.IsNullOrEmpty(criterionPath))
                {
                    criterionPath = map.Table.Name;
                }
                else if (criterionPath != map.Table.Name)
                {
                    criterionPath = criterionPath + "_this";
                }

                aliasMap.Add(map, criterionPath);
            }
            else
            {
                criterionPath = aliasMap[map];
            }

            // The suffix counter starts at the stack size plus any number in a "_baseN" part of
            // the alias. For example, alias "Person_base2" with three maps in the stack gives 5.
            // Regex.Match never returns null; without a match the group is empty and nothing is
            // added.
            int countInStack = mapStack.Count;
            Match matchBase = Regex.Match(criterionPath, @".*_base(?<n>\d*)");
            if (matchBase != null)
            {
                var digit = matchBase.Groups[@"n"].Value;
                if (!string.IsNullOrEmpty(digit))
                {
                    countInStack += int.Parse(digit, CultureInfo.InvariantCulture);
                }
            }

            // Each popped map is expanded while the rest of the stack is still visible. This lets
            // ExpandFetchCommand tell when it has the last map and peek at the next one as its
            // join partner.
            while (mapStack.Count != 0)
            {
                var current = mapStack.Pop();
                ExpandFetchCommand(map, criterionPath, columns, joins, mapStack, aliasMap, origCriterionPath,
                                   countInStack, current);
            }

            return criterionPath;
        }

        /// <summary>
        /// Adds one map level. It picks the map's alias and records it in the alias dictionary,
        /// overwriting any earlier one, then writes the map's columns. Unless it is the last map in
        /// the stack, it adds a left join linking it to the next map through that map's
        /// BasedOnRelationship.
        /// </summary>
        private static void ExpandFetchCommand(Map map, string criterionPath, StringBuilder columns,
                                               Collection<string> joins, Stack<Map> mapStack,
                                               Dictionary<Map, string> aliasMap, string criterionPathIn, int count, Map current)
        {
            string baseTableAlias;
            string tableName = current.Table.Name;

            // The last map popped takes the caller's alias. When the incoming path is not the
            // table name, the others get "<incoming path>_base<n>", where n is count minus the
            // maps left; for example, count 3 with 1 left gives "Customer_base2". Otherwise they
            // use their table name.
            if (mapStack.Count == 0)
            {
                baseTableAlias = criterionPath;
            }
            else if (!String.IsNullOrEmpty(criterionPath) && criterionPathIn != map.Table.Name)
            {
                baseTableAlias = criterionPathIn + "_base" + (count - mapStack.Count).ToString();
            }
            else
            {
                baseTableAlias = current.Table.Name;
            }

            if (!aliasMap.ContainsKey(current))
            {
                aliasMap.Add(current, baseTableAlias);
            }
            else
            {
                aliasMap[current] = baseTableAlias;
            }

            // Each column is written as "\t[alias].[column] as alias_column,\r\n". The callers
            // strip the trailing comma and line break after the last one.
            foreach (Column column in current.Table.Columns)
            {
                columns.AppendFormat("	[{0}].[{1}] as {0}_{1},\r\n", baseTableAlias, column.Name);
            }

            if (mapStack.Count != 0)
            {
                Map parent = mapStack.Peek();
                Relationship relationship = parent.BasedOnRelationship;
                if (relationship == null)
                {
                    throw new PersistenceException(Resources.MissingBasedOnRelationship,
                                                   new object[] { parent.Entity.EntityType.AssemblyQualifiedName });
                }

                string foreignAlias;
                // The partner's alias is reused if it is already known. Otherwise it is derived
                // with the same conditions and suffix formula used for the current map, then
                // recorded.
                if (!aliasMap.ContainsKey(parent))
                {
                    if (String.IsNullOrEmpty(criterionPath) || criterionPathIn == map.Table.Name)
                    {
                        foreignAlias = parent.Table.Name;
                    }
                    else
                    {
                        foreignAlias = criterionPathIn + "_base" + (count - mapStack.Count).ToString();
                    }

                    aliasMap.Add(parent, foreignAlias);
                }
                else
                {
                    foreignAlias = aliasMap[parent];
                }

                // The current table is joined as the child: its child column is matched to the
                // partner's parent column.
                string join = string.Format(
                    CultureInfo.InvariantCulture,
                    "left join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]",
                    tableName,
                    baseTableAlias,
                    relationship.ColumnJoin.ChildColumn.Name,
                    foreignAlias,
                    relationship.ColumnJoin.ParentColumn.Name);

                // A join is not added again when an existing part already ends with the same text,
                // compared ignoring case.
                if (joins.Any(j => j.EndsWith(join, StringComparison.OrdinalIgnoreCase)))
                {
                    // Already dealt with this join condition for this table
                    return;
                }

                // If an existing part already mentions this alias, the new join is inserted in
                // front of it so the alias is declared before that part uses it; otherwise the
                // join is appended.
                string existingBaseTableJoin = joins.FirstOrDefault(j => j.Contains("[" + baseTableAlias + "]"));
                if (existingBaseTableJoin == null)
                {
                    joins.Add(join);
                }
                else
                {
                    int existingBaseTableJoinIndex = joins.IndexOf(existingBaseTableJoin);
                    joins.Insert(existingBaseTableJoinIndex, join);
                }
            }
        }

        /// <summary>
        /// Writes the conditions for one expression into the where text by dispatching on its type.
        /// Relation, logical and select expressions go to their own builders, and an order
        /// expression contributes the conditions of its base expression. Any other type throws
        /// NotSupportedException.
        /// </summary>
        private void BuildWherePart(Expression expression, string criterionPath, StringBuilder where,
                                    Dictionary<string, object> commandParameters, Collection<string> joins,
                                    Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            RelationExpression relationExpression = expression as RelationExpression;
            if (relationExpression != null)
            {
                BuildWherePartForRelationExpression(
                    relationExpression, criterionPath, @where, commandParameters, joins, expressionTree);
            }
            else
            {
                LogicalExpression logicalExpression = expression as LogicalExpression;
                if (logicalExpression != null)
                {
                    BuildWherePartForLogicalExpression(logicalExpression, criterionPath, @where,
                                                       commandParameters, joins, expressionTree);
                }
                else
                {
                    SelectExpression selectExpression = expression as SelectExpression;
                    if (selectExpression != null)
                    {
                        BuildWherePartForSelectExpression(
                            selectExpression, null, @where, commandParameters, joins, expressionTree);
                    }
                    else if (expression is OrderExpression)
                    {
                        // Before recursing, the base expression is registered under the current
                        // path. Its pair is then given the order expression's alias dictionary, so
                        // aliases chosen for one are seen by the other.
                        Expression baseExpression = expression.BaseExpression;
                        Pair<string, Dictionary<Map, string>> updateParts =
                            Helper.UpdateExpressionTree(expressionTree,
                                                        baseExpression, criterionPath);
                        criterionPath = updateParts.First;
                        updateParts.Second = Helper.UpdateExpressionTree(expressionTree,
                                                                         expression, criterionPath).Second;
                        BuildWherePart(expression.BaseExpression, criterionPath, @where, commandParameters,
                                       joins, expressionTree);
                    }
                    else
                    {
                        throw new NotSupportedException(String.Format(
                            CultureInfo.InvariantCulture, Resources.SqlPersistenceProvider_ExpressionTypeNotSupported,
                            expression.GetType().FullName));
                    }
                }
            }
        }
    }
}
