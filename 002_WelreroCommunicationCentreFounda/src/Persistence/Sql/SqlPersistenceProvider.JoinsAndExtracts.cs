/*
 * Generates SQL fragments for the query translation of SqlPersistenceProvider: joins along entity
 * inheritance chains, joins between related entities including association tables, correlated
 * count subqueries over association tables, and SQL Server XML extraction expressions. The
 * builders share the expressionTree dictionary, which maps each query Expression to its alias path
 * and to a per-expression dictionary from Map to table alias. An expression is registered through
 * Helper.UpdateExpressionTree the first time it is seen, and later steps read aliases back through
 * Helper.GetExpressionLeaf. Join strings go into the caller's joins collection and are skipped
 * when an equivalent one is already there, so a path walked by several criteria is joined once.
 * BuildJoin calls BuildForeignJoins and BuildWherePartForSelectExpression, and
 * BuildExtractCriterion calls BuildPrefixesAndNamespaces.
 */
namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using Welrero.CommunicationCentre.Foundation.Persistence;
	using Welrero.CommunicationCentre.Foundation.Persistence.Common;
	using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
	using Welrero.CommunicationCentre.Foundation.Persistence.Sql.Schema;
	using Welrero.CommunicationCentre.Foundation.Query;
	using System.Xml.XPath;



    public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable
    {
        /// <summary>
        /// Joins the tables of entityMap's inheritance chain, one join per adjacent pair of maps
        /// taken from the stack, and records each map's alias in baseAliasMap. Aliases derive from
        /// the alias path of criterionExpression.BaseExpression; when that path equals the entity's
        /// table name, plain table names serve as aliases instead.
        /// </summary>
        private void BuildInheritanceJoins(CriterionExpression criterionExpression, Collection<string> joins, Entity entity, Map entityMap, Dictionary<Map, string> baseAliasMap, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            Stack<Map> stack = this.Session.Schema.GetInheritanceStack(entityMap);
            // Keeps the starting depth so each popped map's position can be turned into a numeric
            // alias suffix.
            int originalStackLength = stack.Count;
            while (stack.Count != 0)
            {
                Map currentMap = stack.Pop();
                string childTable = currentMap.Table.Name;
                string alias;
                string leafAlias = Helper.GetExpressionLeaf(expressionTree, criterionExpression.BaseExpression).First; 
                // The last map popped gets the "_this" suffix; earlier ones get "_base" plus their
                // pop position. For a stack of three maps and leaf path "o", the aliases in pop
                // order are o_base1, o_base2 and o_this.
                if (stack.Count == 0)
                {
                    alias = leafAlias == entityMap.Table.Name ? currentMap.Table.Name : leafAlias + "_this";
                }
                else
                {
                    alias = leafAlias == entityMap.Table.Name ? currentMap.Table.Name : leafAlias + "_base" + (originalStackLength - stack.Count);
                }

                // Any alias already recorded for this map is kept.
                if (!baseAliasMap.ContainsKey(currentMap))
                {
                    baseAliasMap.Add(currentMap, alias);
                }

                if (stack.Count != 0)
                {
                    // The next map on the stack is the one the popped map is joined to; its alias
                    // is computed by the same rule it will get when popped, so both sides agree.
                    // Example: with three maps, after the first pop Count is 2 and the peeked map
                    // gets _base2 (3 - 2 + 1), the alias it receives on the next iteration.
                    Map map = stack.Peek();
                    string parentAlias;
                    if (baseAliasMap.ContainsKey(map))
                    {
                        parentAlias = baseAliasMap[map];
                    }
                    else
                    {
                        if (stack.Count == 1)
                        {
                            parentAlias = leafAlias == entityMap.Table.Name ? map.Table.Name : leafAlias + "_this";
                        }
                        else
                        {
                            parentAlias = leafAlias == entityMap.Table.Name ? map.Table.Name : leafAlias + "_base" + (originalStackLength - stack.Count + 1);
                        }
                        
                        baseAliasMap.Add(map, parentAlias);
                    }

                    // The join condition comes from the peeked map's BasedOnRelationship; without
                    // it the chain cannot be linked, so the method throws.
                    Relationship relationship = map.BasedOnRelationship;
                    if (relationship == null)
                    {
                        throw new PersistenceException(Properties.Resources.MissingBasedOnRelationship, stack.Peek().Entity.EntityType.AssemblyQualifiedName);
                    }

                    string join = string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", childTable, alias, relationship.ColumnJoin.ChildColumn.Name, parentAlias, relationship.ColumnJoin.ParentColumn.Name);
                    // EndsWith rather than equality also treats an existing "left join" with the
                    // same text as a duplicate.
                    if (!joins.Any(j => j.EndsWith(join, StringComparison.OrdinalIgnoreCase)))
                    {
                        joins.Add(join);
                    }

                    // Stops once the requested entity's own map has been joined, so maps further
                    // along the stack are not joined.
                    if (currentMap.Entity == entity)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Produces a correlated subquery counting the association-table rows linked to the current
        /// outer row, for criteria on a member mapped through an association table. criterionPart
        /// receives the SQL and parameterName a name derived from parameterFormat.
        /// </summary>
        private void BuildCountCriterionOnAssociation(CriterionExpression criterionExpression, RelationshipMap relationshipMap, string criterionPath, Collection<string> joins, string parameterFormat, out string criterionPart, out string parameterName, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            // The four columns are picked by which side of the association the member sits on: the
            // key of the table the subquery selects from, the association column joined to it, the
            // association column compared to the outer row, and the outer row's column it is
            // compared with.
            Column parentKeyColumn = (criterionExpression.Member.IsParentSide ? relationshipMap.ChildRelationship.ColumnJoin.ChildColumn : relationshipMap.ParentRelationship.ColumnJoin.ParentColumn);
            Column associationTableParentKeyColumn =( criterionExpression.Member.IsParentSide ? relationshipMap.ChildRelationship.ColumnJoin.ParentColumn : relationshipMap.ParentRelationship.ColumnJoin.ChildColumn);
            Column  associationTableChildKeyColumn = criterionExpression.Member.IsParentSide ? relationshipMap.ParentRelationship.ColumnJoin.ParentColumn : relationshipMap.ChildRelationship.ColumnJoin.ChildColumn;
            Column  childKeyColumn = criterionExpression.Member.IsParentSide ? relationshipMap.ParentRelationship.ColumnJoin.ChildColumn : relationshipMap.ChildRelationship.ColumnJoin.ParentColumn;

            // The base expression is expected to be an ObjectExpression; its entity decides
            // whether inherited tables must be joined first.
            Entity parentEntity = (criterionExpression.BaseExpression as ObjectExpression).Entity;

            // Registers the expression on first sight; when it is already in the tree, the
            // caller's criterionPath is used as it is.
            if (!expressionTree.Keys.Any(k => object.Equals(k, criterionExpression)))
            {
                criterionPath = Helper.UpdateExpressionTree(expressionTree, criterionExpression, criterionPath).First;
            }

            Dictionary<Map, string> baseAliasMap = Helper.GetExpressionLeaf(expressionTree, criterionExpression).Second; 
            
            // When the member is declared on a base entity rather than on parentEntity itself,
            // parentEntity's inheritance chain is joined so the declaring entity's table has an
            // alias the subquery can correlate to.
            if (criterionExpression.Member.DeclaringEntity != parentEntity)
            {
                Stack<Map> stack = this.Session.Schema.GetInheritanceStack(this.Session.Schema.FindMap(parentEntity));
                while (stack.Count > 1)
                {
                    Map childMap = stack.Pop();
                    Map parentMap = stack.Peek();
                    Relationship relationship = parentMap.BasedOnRelationship;
                    if (relationship == null)
                    {
                        throw new PersistenceException(Properties.Resources.MissingBasedOnRelationship, parentMap.Entity.EntityType.AssemblyQualifiedName);
                    }

                    string childTable;
                    // Existing aliases are reused; otherwise the table name itself becomes the
                    // alias and is recorded for later steps.
                    if (baseAliasMap.ContainsKey(childMap))
                    {
                        childTable = baseAliasMap[childMap];
                    }
                    else
                    {
                        childTable = childMap.Table.Name;
                        baseAliasMap.Add(childMap, childTable);
                    }

                    string parentTable;
                    if (baseAliasMap.ContainsKey(parentMap))
                    {
                        parentTable = baseAliasMap[parentMap];
                    }
                    else
                    {
                        parentTable = parentMap.Table.Name;
                        baseAliasMap.Add(parentMap, parentTable);
                    }

                    string join = string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", childMap.Table.Name, childTable, relationship.ColumnJoin.ChildColumn.Name, parentTable, relationship.ColumnJoin.ParentColumn.Name);
                    if (!joins.Any(candidate => candidate.EndsWith(join, StringComparison.OrdinalIgnoreCase)))
                    {
                        joins.Add(join);
                    }

                    // Ends the walk after the link whose child is parentEntity's own map.
                    if (childMap.Entity == parentEntity)
                    {
                        break;
                    }
                }
            }
         
            // The declaring entity's map falls back to criterionPath as its alias; the subquery's
            // where clause correlates to whatever alias is recorded here.
            Map associationEntityMap = this.Session.Schema.FindMap(criterionExpression.Member.DeclaringEntity);
            if (!baseAliasMap.ContainsKey(associationEntityMap))
            {
                baseAliasMap.Add(associationEntityMap, criterionPath);
            }
            
            // The member name is appended so the subquery's own aliases stay distinct from the
            // outer query's. Example: path "o" and member Items give the aliases o_Items_Count and
            // o_Items_association.
            criterionPath = criterionPath + "_" + criterionExpression.MemberName;
            
            criterionPart = string.Format(
					CultureInfo.InvariantCulture, 
					@"(
	select
		count(1)
	from
		[{0}] [{1}]
	join [{2}] [{3}] on [{3}].[{4}] = [{1}].[{5}]
	where
		[{3}].[{6}] = [{7}].[{8}]
)", parentKeyColumn.Table.Name, 
					criterionPath + "_Count", 
					associationTableParentKeyColumn.Table.Name, 
					criterionPath + "_association" ,
					associationTableParentKeyColumn.Name, 
					parentKeyColumn .Name, 
					associationTableChildKeyColumn.Name,
					baseAliasMap[associationEntityMap], childKeyColumn.Name); 

            // A null or empty format yields no parameter name; otherwise the path and "Count" are
            // formatted in and any double underscore in the result is collapsed to one.
            parameterName = string.IsNullOrEmpty(parameterFormat) ? null : string.Format(CultureInfo.InvariantCulture, parameterFormat, criterionPath, "Count").Replace("__", "_");
        }

		private RelationshipMap BuildJoin(string criterionPath, ObjectExpression objectExpression, ObjectExpression nextObjectExpression, StringBuilder @where, bool orderIsReversed, Dictionary<string, object> commandParameters, Collection<string> joins, out SqlColumn foreignColumn, out SqlColumn localColumn, out Map foreignMap, out string criterionPathOut,
            Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            Member member = objectExpression.Member;
            EntityRelationship entityRelationship = member.EntityRelationship;
            RelationshipMap relationshipMap = this.Session.Schema.FindRelationshipMapByObjectRelationship(entityRelationship.Name);
            // A relationship with no mapping cannot be turned into SQL, so resolution fails with
            // the relationship's name.
            if (relationshipMap == null)
            {
                throw new PersistenceException(Properties.Resources.MissingRelationshipMap, entityRelationship.Name);
            }

            if (!expressionTree.Keys.Any(k => object.Equals(k, objectExpression)))
            {
                criterionPath = Helper.UpdateExpressionTree(expressionTree, objectExpression, criterionPath).First;
            }

            // nextObjectExpression's path extends objectExpression's leaf path with the next
            // member's alias, or its name when it has none; when objectExpression is a
            // SelectExpression the leaf path is reused unchanged. Example: leaf "o" and member
            // Customer give "o_Customer".
            if (!expressionTree.Keys.Any(k => object.Equals(k, nextObjectExpression)))
            {
                if (objectExpression is SelectExpression)
                {
                    criterionPath = Helper.GetExpressionLeaf(expressionTree, objectExpression).First;
                }
                else
                {
                    criterionPath = Helper.GetExpressionLeaf(expressionTree, objectExpression).First + "_" + (nextObjectExpression.Member.Alias ?? nextObjectExpression.Member.Name);
                }

                criterionPath = Helper.UpdateExpressionTree(expressionTree, nextObjectExpression, criterionPath).First;
            }
            else
            {
                criterionPath = Helper.GetExpressionLeaf(expressionTree, nextObjectExpression).First;
            }

            ColumnJoin columnJoin;
            // A relationship map with a direct Relationship joins the two entity tables; which
            // column counts as local depends on whether the member sits on the parent side.
            if (relationshipMap.Relationship != null)
            {
                columnJoin = relationshipMap.Relationship.ColumnJoin;
                localColumn = (member.IsParentSide ? columnJoin.ParentColumn : columnJoin.ChildColumn) as SqlColumn;
                foreignColumn = (member.IsParentSide ? columnJoin.ChildColumn : columnJoin.ParentColumn) as SqlColumn;
            }
            else
            {
                // Otherwise the relationship runs through an association table: the columns handed
                // to the caller are the child and parent columns of one side's join, and the other
                // side's relationship forms the join to the association table built here.
                Relationship relationship = member.IsParentSide ? relationshipMap.ChildRelationship : relationshipMap.ParentRelationship;
                columnJoin = (member.IsParentSide ? relationshipMap.ParentRelationship : relationshipMap.ChildRelationship).ColumnJoin;
                localColumn = columnJoin.ChildColumn as SqlColumn;
                foreignColumn = columnJoin.ParentColumn as SqlColumn;

                Table table = relationship.Parent;
                Map associationTableMap = this.Session.Schema.FindMap(relationship.Child);

                // The association table's alias is read from nextObjectExpression's alias map, so
                // that map must already hold an entry for it; the join adds an "_association"
                // suffix to it.
                string associationTableCriterionPath = Helper.GetExpressionLeaf(expressionTree, nextObjectExpression).Second[associationTableMap];

                string autoJoin = string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}_association] on [{1}_association].[{2}] = [{1}].[{3}]", table.Name, associationTableCriterionPath, relationship.ColumnJoin.ParentColumn.Name, relationship.ColumnJoin.ChildColumn.Name);
                // This join is written to @where rather than to joins; with reversed order it goes
                // before the existing text, otherwise after it.
                if (orderIsReversed)
                {
                    @where.Insert(0, autoJoin + Environment.NewLine);
                }
                else
                {
                    @where.AppendLine(autoJoin);
                }
            }

            Entity entity = objectExpression.Entity;
            foreignMap = this.Session.Schema.FindMap(entity);

            // The foreign entity's own map is aliased as the next expression's path plus "_this",
            // for example "o_Customer_this", unless it already has an alias.
            Dictionary<Map, string> aliasMap = Helper.GetExpressionLeaf(expressionTree, objectExpression).Second;
            if (!aliasMap.ContainsKey(foreignMap))
            {
                aliasMap.Add(foreignMap, criterionPath + "_this");
            }

			// Inherited tables of the foreign entity are joined only when the next member is
			// declared on a different type than the one declaring the linked member.
			if (nextObjectExpression != null && (nextObjectExpression.Member.DeclaringType != member.LinkedMember.DeclaringType))
            {
				BuildForeignJoins(criterionPath, nextObjectExpression, orderIsReversed, joins, foreignMap, aliasMap);
            }

            // A SelectExpression as the next step adds its own where conditions under the same
            // path.
            SelectExpression selectExpression = nextObjectExpression as SelectExpression;
            if (selectExpression != null)
            {
                this.BuildWherePartForSelectExpression(selectExpression, criterionPath, @where, commandParameters, joins, expressionTree);
            }

            criterionPathOut = criterionPath;
            return relationshipMap;
        }

		/// <summary>
		/// Left-joins the inheritance chain of foreignMap for the maps whose entities can hold the
		/// member reached by nextObjectExpression, first giving "_base" aliases to maps that have
		/// none yet. The stack comes from MappingSchema.Current rather than from a session's
		/// schema.
		/// </summary>
		private static void BuildForeignJoins(string criterionPath, ObjectExpression nextObjectExpression, bool orderIsReversed, Collection<string> joins, Map foreignMap, Dictionary<Map, string> aliasMap)
		{
			Stack<Map> mapStack = MappingSchema.Current.GetInheritanceStack(foreignMap);
			int mapNumbering = 1;
			// Numbering runs over the stack in pop order and counts down, and only maps that get a
			// new alias use up a number. Example: a stack of three with the top map already
			// aliased gives the second map _base2 and the third _base1.
			foreach (Map map in mapStack.ToList())
			{
				if (!aliasMap.ContainsKey(map))
				{
					aliasMap.Add(map, criterionPath + "_base" + (mapStack.Count - mapNumbering++));
				}
			}

			// The last map is never popped, since each pop needs a next map on the stack to join
			// to.
			while (mapStack.Count > 1)
			{
				Map currentMap = mapStack.Pop();
				// Maps whose entity type is not assignable to the member's declaring type are
				// passed over without a join.
				if (nextObjectExpression.Member.DeclaringType.IsAssignableFrom(currentMap.Entity.EntityType))
				{
					Relationship relationship = mapStack.Peek().BasedOnRelationship;
					if (relationship == null)
					{
						throw new PersistenceException(Properties.Resources.MissingBasedOnRelationship, mapStack.Peek().Entity.EntityType.AssemblyQualifiedName);
					}

					// Reversed order joins the next map's parent table under its alias, otherwise
					// the popped map's child table under its alias; the ON condition compares the
					// same two columns either way.
					string join = string.Format(CultureInfo.InvariantCulture, orderIsReversed ? "left join [{0}] [{2}] on [{2}].[{3}] = [{4}].[{5}]" : "left join [{1}] [{4}] on [{4}].[{5}] = [{2}].[{3}]", relationship.Parent.Name, relationship.Child.Name, aliasMap[mapStack.Peek()], relationship.ColumnJoin.ParentColumn.Name, aliasMap[currentMap], relationship.ColumnJoin.ChildColumn.Name);
					if (!joins.Any(j => string.Equals(j, join, StringComparison.OrdinalIgnoreCase)))
					{
						Dictionary<Map, string> aliasMapLocal = aliasMap;
						// If an existing join already mentions the popped map's alias, the new
						// join is placed in front of it, unless that join already ends with the
						// new text; with no such join it is appended.
						string proposedInheritanceJoinPart = joins.FirstOrDefault(s => s.Contains("[" + aliasMapLocal[currentMap] + "]"));
						if (proposedInheritanceJoinPart != null)
						{
							int index = joins.IndexOf(proposedInheritanceJoinPart);
							if (!proposedInheritanceJoinPart.EndsWith(join))
							{
								joins.Insert(index, join);
							}
						}
						else
						{
							joins.Add(join);
						}
					}
				}
			}
		}

        /// <summary>
        /// Builds a correlated subquery that shreds the XML column named after the criterion member
        /// with an XQuery path and returns the text of each matched node, for Extract criteria.
        /// Arguments are evaluated, then checked: one string or XPathExpression, optionally
        /// followed by exactly one string array of prefix and namespace pairs.
        /// </summary>
        private void BuildExtractCriterion(FunctionExpression expression, string criterionPath, string criterionPartIn, string parameterFormat, out string criterionPart, out string parameterName, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree)
        {
            if (expression.Arguments == null)
            {
                throw new InvalidExpressionException("Expression is invalid: missing arguments in Extract function");
            }

            object[] evaluatedArguments = new object[expression.Arguments.Count];
            for (int i = 0; i < expression.Arguments.Count; i++)
            {
                // Arguments that are Expressions are evaluated against the session with no target
                // object; other values pass through as they are.
                evaluatedArguments[i] = expression.Arguments[i] is Expression ? ((Expression)expression.Arguments[i]).GetValue(null, this.Session) : expression.Arguments[i];
            }

            if (evaluatedArguments.Length >= 2)
            {
                // The second argument must be a string array of even length, and no third argument
                // is accepted. Example: {"p", "ns1"} passes, {"p"} throws.
                if (!(evaluatedArguments[1] is string[]) || ((string[])evaluatedArguments[1]).Length % 2 != 0 || evaluatedArguments.Length > 2)
                {
                    throw new InvalidExpressionException("Expression is invalid: wrong number of arguments in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
                }
            }

            if (!typeof(string).IsAssignableFrom(evaluatedArguments[0].GetType()) && !typeof(XPathExpression).IsAssignableFrom(evaluatedArguments[0].GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of argument in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }

            StringBuilder query = new StringBuilder();
            if (evaluatedArguments.Length == 2)
            {
                BuildPrefixesAndNamespaces(evaluatedArguments, query);
            }

            // Namespace declarations come first, then the path; for an XPathExpression its
            // Expression text is used.
            query.Append(evaluatedArguments[0] is string ? evaluatedArguments[0] : ((XPathExpression)evaluatedArguments[0]).Expression);

            CriterionExpression criterionExpression = expression.BaseExpression as CriterionExpression;
            // The member's alias, or its name, names both the XML column read and the subquery's
            // table alias.
            string lastPropertyName = criterionExpression.Member.Alias ?? criterionExpression.Member.Name;

            Map map = this.Session.Schema.FindMap(criterionExpression.Member.DeclaringEntity);
            if (map == null)
            {
                throw new MappingSchemaException(Properties.Resources.NoMapForType, criterionExpression.Member.DeclaringType.FullName);
            }
            
            Table primaryTable = map.Table;

            if (!expressionTree.Keys.Any(k => object.Equals(k, expression)))
            {
                criterionPath = Helper.UpdateExpressionTree(expressionTree, expression, criterionPath).First;
            }

            // criterionPath is passed by ref, so its value after this call is what forms the
            // subquery alias.
            string alias = Helper.GetAlias(ref criterionPath, criterionExpression, map, expressionTree);

            // SQL Server's nodes() yields one row per node matched by the path, and value('.')
            // reads each as varchar(max). Single quotes in the path are doubled so it stays inside
            // its SQL string literal. The subquery correlates on the primary key, to
            // criterionPartIn when given, else to the outer alias's key column.
            criterionPart = string.Format(
				CultureInfo.InvariantCulture, @"(
		select
			Nodes.{0}Subset.value('.', 'varchar(max)')
		from
			[{1}] [{2}]
		cross apply
			[{2}].[{0}].nodes('{3}') as Nodes({0}Subset)
		where
			[{2}].[{4}] = {5}
	)", 
				lastPropertyName, 
				primaryTable.Name,
				criterionPath + "_" + lastPropertyName, 
				query.ToString ().Replace("'", "''"), 
				primaryTable.PrimaryKey.Name,
				criterionPartIn ?? "[" + alias + "].[" + primaryTable.PrimaryKey.Name + "]"); 
				
			// Unlike the count criterion, only a null format suppresses the parameter name here.
			parameterName = parameterFormat == null ? null : string.Format(CultureInfo.InvariantCulture, parameterFormat, criterionPath, lastPropertyName);
        }

        /// <summary>
        /// Turns the even-length string array in arguments[1] into XQuery namespace declarations
        /// appended to query. A null prefix declares the default namespace; repeating a prefix with
        /// the same namespace is ignored, with a different one throws. Example:
        /// {"a","ns1",null,"ns2","a","ns1"} yields declare namespace a="ns1";declare default
        /// namespace "ns2";
        /// </summary>
        private static void BuildPrefixesAndNamespaces(object[] arguments, StringBuilder query)
        {
            string[] prefixesAndNamespaces = arguments[1] as string[];
            Dictionary<string, string> helperDictionary = new Dictionary<string, string>();

            for (int i = 0; i < prefixesAndNamespaces.Length; i += 2)
            {
                string prefix = prefixesAndNamespaces[i];
                if (prefix == null)
                {
                    prefix = string.Empty;
                }

                if (helperDictionary.ContainsKey(prefix) && !helperDictionary[prefix].Equals(prefixesAndNamespaces[i + 1]))
                {
                    throw new InvalidExpressionException("Expression is invalid: prefix '{0}' was used more than once", prefix);
                }

                if (helperDictionary.ContainsKey(prefix))
                {
                    continue;
                }

                // A null namespace is reported separately from an empty one; both throw.
                if (prefixesAndNamespaces[i + 1] == null)
                {
                    throw new InvalidExpressionException("Expression is invalid: expected xml namespace, but got '{0}'", prefixesAndNamespaces[i + 1]);
                }

                string xmlNamespace = prefixesAndNamespaces[i + 1];
                if (string.IsNullOrEmpty(xmlNamespace))
                {
                    throw new InvalidExpressionException("Expression is invalid: namespace cannot be empty");
                }

                helperDictionary.Add(prefix, xmlNamespace);
                query.AppendFormat(string.IsNullOrEmpty(prefix) ? "declare default namespace \"{1}\";" : "declare namespace {0}=\"{1}\";", prefix, xmlNamespace);

            }
        }

        /// <summary>
        /// Builds an expression reading one value from the XML that criterionPartIn yields,
        /// applying the path through SQL Server's value() as nvarchar(max), then merges
        /// functionJoins into joins. Validation and namespace handling match BuildExtractCriterion
        /// but are written inline here.
        /// </summary>
        private void BuildExtractSingleValueCriterion(FunctionExpression expression, Collection<string> joins, Collection<string> functionJoins, string criterionPartIn, out string criterionPart)
        {
            if (expression.Arguments == null)
            {
                throw new InvalidExpressionException("Expression is invalid: missing arguments in ExtractSingleValue function");
            }

            object[] evaluatedArguments = new object[expression.Arguments.Count];
            for (int i = 0; i < expression.Arguments.Count; i++)
            {
                evaluatedArguments[i] = expression.Arguments[i] is Expression ? ((Expression)expression.Arguments[i]).GetValue(null, this.Session) : expression.Arguments[i];
            }

            if (evaluatedArguments.Length >= 2)
            {
                if (!(evaluatedArguments[1] is string[]) || ((string[])evaluatedArguments[1]).Length % 2 != 0 || evaluatedArguments.Length > 2)
                {
                    throw new InvalidExpressionException("Expression is invalid: wrong number of arguments in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
                }
            }

            if (!typeof(string).IsAssignableFrom(evaluatedArguments[0].GetType()) && !typeof(XPathExpression).IsAssignableFrom(evaluatedArguments[0].GetType()))
            {
                throw new InvalidExpressionException("Expression is invalid: wrong type of argument in Extract FunctionExpression. Extract expects a single argument of type String or XPathExpression, followed by an unlimited number of {prefix, namespace} combinations");
            }

            StringBuilder prefixesAndNamespacesQueryPart = new StringBuilder();
            if (evaluatedArguments.Length == 2)
            {
                string[] prefixesAndNamespaces = evaluatedArguments[1] as string[];
                Dictionary<string, string> helperDictionary = new Dictionary<string, string>();

                for (int i = 0; i < prefixesAndNamespaces.Length; i += 2)
                {
                    string prefix = prefixesAndNamespaces[i];
                    if (prefix == null)
                    {
                        prefix = string.Empty;
                    }

                    if (helperDictionary.ContainsKey(prefix) && !helperDictionary[prefix].Equals(prefixesAndNamespaces[i + 1]))
                    {
                        throw new InvalidExpressionException("Expression is invalid: prefix '{0}' was used more than once", prefix);
                    }

                    if (helperDictionary.ContainsKey(prefix))
                    {
                        continue;
                    }

                    if (prefixesAndNamespaces[i + 1] == null)
                    {
                        throw new InvalidExpressionException("Expression is invalid: expected xml namespace, but got '{0}'", prefixesAndNamespaces[i + 1]);
                    }

                    string xmlNamespace = prefixesAndNamespaces[i + 1];
                    if (string.IsNullOrEmpty(xmlNamespace))
                    {
                        throw new InvalidExpressionException("Expression is invalid: namespace cannot be empty");
                    }

                    helperDictionary.Add(prefix, xmlNamespace);
                    prefixesAndNamespacesQueryPart.AppendFormat(string.IsNullOrEmpty(prefix) ? "declare default namespace \"{1}\";" : "declare namespace {0}=\"{1}\";", prefix, xmlNamespace);

                }
            }

            // Wrapping the path as (path)[1] picks the first matching node, because value() needs
            // a path that returns at most one node.
            prefixesAndNamespacesQueryPart.AppendFormat("({0})[1]", evaluatedArguments[0] is string ? evaluatedArguments[0] : ((XPathExpression)evaluatedArguments[0]).Expression);

            // Single quotes are doubled for the SQL literal; no subquery is built, and the call is
            // applied directly to the incoming expression.
            criterionPart = string.Format(CultureInfo.InvariantCulture, "{0}.value('{1}', 'nvarchar(max)')", criterionPartIn, prefixesAndNamespacesQueryPart.ToString().Replace("'", "''"));
            
            // Joins needed by the function's input are added once; this check is exact and
            // case-sensitive, unlike the case-insensitive checks in the join builders.
            foreach (string newJoin in functionJoins)
            {
                if (!joins.Contains(newJoin))
                {
                    joins.Add(newJoin);
                }
            }
        }
    }
}
