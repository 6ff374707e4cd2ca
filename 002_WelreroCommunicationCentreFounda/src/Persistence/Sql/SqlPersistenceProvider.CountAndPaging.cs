/*
 * Turns query expressions into SQL Server commands for counting and fetching, and fills the
 * parameters of prepared commands from a business object. CreateCountCommand adds one subquery per
 * concrete mapped type that the query type covers and combines them into one command text.
 * CreateFetchAllCommand selects every column along the inheritance chain of the queried map, adds
 * the type column, the where part and the order part, and hands the text to BuildCommand, which
 * wraps it in a ROW_NUMBER window when a page size is given. Both paths share an expression tree
 * dictionary that maps each expression to its alias path and a map-to-alias table, so joins built
 * for criteria reuse the same aliases. PrepareCommand reads each parameter name back as a member
 * path, walks it from the object through value holders, hidden members and lazy-loaded members,
 * and converts the result to the parameter's DbType.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Configuration;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;

#endregion

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql {
	/// <summary>
	/// Utilises a number of different SQL factries to allow implement Microsoft SQL Server database persistence.
	/// </summary>
	public partial class SqlPersistenceProvider : PersistenceProvider, IDisposable {
		#region Methods (14)

		// Private Methods (14) 

		private void BuildTruncateCriterion(FunctionExpression expression, object value, string criterionPartIn, out string criterionPart, out object newValue) {
			// Both outputs start as the inputs, so a DateTimePart that the switch does not list
			// leaves the column text and the compared value unchanged.
			newValue = value;
			criterionPart = criterionPartIn;

			// Truncate takes exactly one argument, the part to keep; a null argument list or any
			// count other than one is rejected before anything is built.
			if (expression.Arguments == null || expression.Arguments.Count != 1) {
				throw new InvalidExpressionException("Truncate Expression is invalid: Truncate expects a single argument of type 'Welrero.CommunicationCentre.Foundation.Query.DateTimePart'");
			}

			// The argument may itself be an expression, which is evaluated against the session to
			// obtain the DateTimePart; a plain value is used as it is. Anything that is not a
			// DateTimePart after this step is rejected below.
			var dateTimePartValue = expression.Arguments[0] is Expression?((Expression)expression.Arguments[0]).GetValue(null, Session):expression.Arguments[0];
			if (!(dateTimePartValue is DateTimePart)) {
				throw new InvalidExpressionException("Truncate Expression is invalid: Truncate expects a single argument of type 'Welrero.CommunicationCentre.Foundation.Query.DateTimePart'");
			}
			switch ((DateTimePart)dateTimePartValue) {
				case DateTimePart.Date:
					// The truncate rule strips the time by counting whole days from day 0 and
					// adding them back to day 0. The adjust rule escapes its inner placeholder as
					// {{0}}, so once it is formatted with a unit and an amount it still holds a
					// {0} for the next format call.
					const string TRUNCATE_SQLRULE_DATE_RAW = "dateadd(dd, datediff(dd, 0, {0}), 0)";
					const string DATEADJUST_SQLRULE_RAW = "dateadd({0}, {1}, {{0}})";
					string dateModifier = TRUNCATE_SQLRULE_DATE_RAW;
					
					// With no compared value only the column is truncated. With one, the value is
					// cut to midnight, and the column is shifted by the local UTC offset of that
					// date before it is truncated.
					if (value != null) {
						newValue = ((DateTime)value).Date;

						TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset((DateTime)newValue);
						if (offset.Hours != 0) {
							// Worked example for an offset of +2:00: the adjust rule becomes
							// dateadd(hh, 2, {0}), and formatting the truncate rule with it gives
							// dateadd(dd, datediff(dd, 0, dateadd(hh, 2, {0})), 0). A negative
							// offset yields a negative amount in the same way.
							dateModifier = string.Format(CultureInfo.InvariantCulture, dateModifier, string.Format(CultureInfo.InvariantCulture, DATEADJUST_SQLRULE_RAW, "hh", offset.Hours));
						}
						if (offset.Minutes != 0) {
							// For an offset of +5:30 the minutes step nests inside the hours step:
							// dateadd(dd, datediff(dd, 0, dateadd(hh, 5, dateadd(mi, 30, {0}))),
							// 0). Each step keeps exactly one {0} for the column.
							dateModifier = string.Format(CultureInfo.InvariantCulture, dateModifier, string.Format(CultureInfo.InvariantCulture, DATEADJUST_SQLRULE_RAW, "mi", offset.Minutes));
						}
					}
					// The last remaining placeholder receives the column expression built by the
					// caller.
					criterionPart = string.Format(CultureInfo.InvariantCulture, dateModifier, criterionPartIn);
					return;
				case DateTimePart.Day:
					// The day, month, quarter, week and year parts compare the number returned by
					// datepart with the value as given; newValue is not changed for them.
					criterionPart = string.Format(CultureInfo.InvariantCulture, "datepart(day, {0})", criterionPartIn);
					return;
				case DateTimePart.Month:
					criterionPart = string.Format(CultureInfo.InvariantCulture, "datepart(month, {0})", criterionPartIn);
					return;
				case DateTimePart.Time:
					if (value != null) {
						// A TimeSpan value is placed on 1900-01-01, the date SQL Server uses for
						// day 0. This matches the column expression below, which removes the
						// column's whole days since day 0 and keeps only its time on that same
						// date. A value that is not a TimeSpan fails the cast.
						newValue = new DateTime(1900, 1, 1).Add((TimeSpan)value);
					}
					criterionPart = string.Format(CultureInfo.InvariantCulture, "dateadd(dd, -datediff(dd, 0, {0}), {0})", criterionPartIn);
					return;
				case DateTimePart.Quarter:
					criterionPart = string.Format(CultureInfo.InvariantCulture, "datepart(quarter, {0})", criterionPartIn);
					return;
				case DateTimePart.Week:
					// ISO_WEEK gives the ISO 8601 week number, not the week counted from the first
					// of January.
					criterionPart = string.Format(CultureInfo.InvariantCulture, "datepart(ISO_WEEK, {0})", criterionPartIn);
					return;
				case DateTimePart.Year:
					criterionPart = string.Format(CultureInfo.InvariantCulture, "datepart(year, {0})", criterionPartIn);
					return;
			}
		}

		/// <summary>
		/// Chooses the translation by the kind of expression. A CriterionExpression gets its join
		/// path and then its column and parameter; a FunctionExpression goes to the function
		/// overload, which sets every output itself. An expression of none of the three tested
		/// kinds ends in an InvalidExpressionException.
		/// </summary>
		private string BuildCriterionPart(Expression expression, string criterionPath, StringBuilder where, Collection<string> joins, object value, string parameterFormat, bool orderIsReversed, Dictionary<string, object> commandParameters, out object newValue, out string parameterName, out string criterionPart, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree) {
			CriterionExpression criterion = expression as CriterionExpression;
			if (criterion != null) {
				criterionPath = BuildCriterionPart((ObjectExpression)criterion, criterionPath, where, joins, orderIsReversed, commandParameters, expressionTree);
				BuildParameter(criterionPath, criterion, value, parameterFormat, commandParameters, out newValue, out parameterName, out criterionPart, expressionTree);
				return criterionPath;
			}
			else {
				FunctionExpression funcExpression = expression as FunctionExpression;
				if (funcExpression != null) {
					return BuildCriterionPart(funcExpression, criterionPath, where, joins, value, parameterFormat, orderIsReversed, commandParameters, out newValue, out parameterName, out criterionPart, expressionTree);
				}
			}

			SelectExpression selectCriterion = expression as SelectExpression;
			if (selectCriterion != null) {
				criterionPath = BuildCriterionPart((ObjectExpression)selectCriterion, criterionPath, where, joins, orderIsReversed, commandParameters, expressionTree);
				BuildParameter(criterionPath, criterion, value, parameterFormat, commandParameters, out newValue, out parameterName, out criterionPart, expressionTree);
				return criterionPath;
			}

			throw new InvalidExpressionException("Expression cannot be translated to SQL query");
		}

		/// <summary>
		/// Fills every parameter of the command from obj and then attaches a connection from
		/// CreateConnection. For each parameter, the member path encoded in its name is walked from
		/// obj, one segment per loop pass, and the value reached is converted to the parameter's
		/// DbType.
		/// </summary>
		private void PrepareCommand(SqlCommand result, BusinessObject obj) {
			foreach (SqlParameter parameter in result.Parameters) {
				// Make sure the ParameterName is formatted correctly with double 
				// underscores so that it can be parsed properly.
				string path = Regex.Replace(parameter.ParameterName, @"([A-Za-z0-9])(__)(.+?)", "$1.$3");

				// Strip off the type name at the beginning of the path.
				var memberPaths = path.Substring(path.IndexOf('.') + 1).Split(new[] { '.' });
				// The walk starts at obj. For a parameter named Client__Address__City the rewrite
				// gives Client.Address.City and the type part Client is dropped; the loop then
				// reads Address from obj and City from that result. A name with no dot keeps its
				// whole text as the single segment.
				object value = obj;
				Member member = null;

				// Process each of the individual members in the path...
				for (int i = 0; i < memberPaths.Length; i++) {
					// Value holders are unwrapped first, so the entity lookup and the member read
					// work on the held object and not on the holder.
					if (value is IValueHolder holder) {
						value = holder.UnderlyingValue;
					}
					// A null partway through ends the walk; that null, not a later member, goes on
					// to the conversion below.
					if (value == null) {
						break;
					}

					// The entity is looked up by the runtime type of the current value, so a
					// derived object resolves its own entity and members; a type with no entity
					// throws.
					Entity entity = Session.Schema.EntitySchema.FindEntity(value.GetType());
					if (entity == null) {
						throw new PersistenceException(Resources.NoEntityForType, value.GetType().FullName);
					}

					// Members match a segment by Name or by Alias, using ordinal, case-sensitive
					// comparison. j counts the members compared, so after a full pass without a
					// match it equals the snapshot length.
					int j = 0;
					Member[] members = entity.AllMembers.ToArray();
					foreach (Member item in members) {
						j++;
						if (string.Equals(item.Name, memberPaths[i], StringComparison.Ordinal) || string.Equals(item.Alias, memberPaths[i], StringComparison.Ordinal)) {
							member = item;
							break;
						}
					}

					if (member == null) {
						// The repeat search runs only when AllMembers now reports a count
						// different from j. A segment still unmatched after it throws NoSuchMember
						// with the entity type and the segment.
						if (j != entity.AllMembers.Count) {
							foreach (Member item in entity.AllMembers.ToArray()) {
								if (string.Equals(item.Name, memberPaths[i], StringComparison.Ordinal) || string.Equals(item.Alias, memberPaths[i], StringComparison.Ordinal)) {
									member = item;
									break;
								}
							}
						}

						if (member == null) {
							throw new PersistenceException(Resources.NoSuchMember, entity.EntityType.Name, memberPaths[i]);
						}
					}

					// Hidden members are read through the key manager in the identity map. When
					// PrepareHiddenMember returns true, the walk stops with the foreign key value,
					// and member is switched to the key member.
					if (member.IsHidden) {
						if (PrepareHiddenMember(ref value, ref member)) {
							break;
						}
					}
					else if (member.IsLazyLoadable) {
						if (PrepareLazyLoadedMember(ref value, member)) {
							break;
						}
					}
					else {
						// An ordinary member is read by reflection from the current value.
						value = member.MemberInfo.GetValue(value);
					}
				}

				// The ConvertToLocalTime flag of the last member resolved decides how date values
				// are converted; for a hidden member this may be the key member that was swapped
				// in.
				value = value.Transform(parameter.DbType, member.ConvertToLocalTime ? ConversionOptions.ConvertToLocalTime : ConversionOptions.None);
				// A parameter that does not accept null rejects DBNull here, and the error names
				// the dotted member path.
				if (!parameter.IsNullable && value == System.DBNull.Value) {
					throw new PersistenceException(Resources.NullNotAllowed, Regex.Replace(parameter.ParameterName, @"([A-Za-z0-9])(__)(.+?)", "$1.$3"));
				}

				parameter.Value = value;
			}

			// The connection is set only after every parameter has a value, so a failing member
			// path throws before any connection is attached.
			result.Connection = CreateConnection() as SqlConnection;
		}

		/// <summary>
		/// Reads the member's value holder field from the owning object. The return value tells
		/// PrepareCommand whether to stop the walk: true when value now holds a final key value,
		/// DBNull or null; false when value holds the loaded object to walk into.
		/// </summary>
		private bool PrepareLazyLoadedMember(ref object value, Member member) {
			// A missing holder, including a null field, ends the walk with a null value.
			if (!(member.ValueHolderField.GetValue(value) is IValueHolder holder)) {
				value = null;
				return true;
			}

			// An unloaded member is not loaded here; its key is taken from the identity map
			// instead. If the object is not yet tracked, it is added to the context first so that
			// its key managers exist.
			if (!holder.LazyLoaded) {
				BusinessObject valueObject = value as BusinessObject;
				ObjectInfo info = Session.Context.IdentityMap[valueObject];
				if (info == null) {
					info = Session.Context.Add(valueObject);
				}

				ObjectKeyManager manager = info[member.Name];
				// Only a single-valued side with a known foreign key has one key to pass; a
				// to-many side or a missing key gives DBNull.
				if ((manager.IsToMany == false) && (manager.ForeignKey != null)) {
					value = manager.ForeignKey.KeyValue;
				}
				else {
					value = System.DBNull.Value;
				}
				return true;
			}

			value = holder.UnderlyingValue;
			return false;
		}

		/// <summary>
		/// Resolves a hidden member through the key manager of the owning object, which must
		/// already be in the identity map. A to-many hidden member cannot map to one parameter and
		/// throws. With no foreign key the value becomes null and the walk continues, ending at the
		/// null check on the next pass.
		/// </summary>
		private bool PrepareHiddenMember(ref object value, ref Member member) {
			ObjectInfo info = Session.Context.IdentityMap[value as BusinessObject];
			if (info == null) {
				throw new PersistenceException(Resources.ObjectNotInContext, value.ToString());
			}
			ObjectKeyManager manager = info[member.Name];

			if (manager.IsToMany) {
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ToManyWasUnexpected, member.Name));
			}

			value = null;
			// When the related object is in the context, the walk goes on into it (false). When
			// only the key is known, member and value are both switched to the key, so the caller
			// converts the key with the key member's settings (true).
			if (manager.ForeignKey != null) {
				value = Session.Context.GetBusinessObject(manager.ForeignKey);
				if (value == null) {
					// This BO has a foreign key value only, so borrow the current member 
					// to use when evaluating the other aspects of this parameter.
					member = manager.ForeignKey.KeyMember;
					value = manager.ForeignKey.KeyValue;
					return true;
				}
			}
			return false;
		}
		#endregion
		#region Methods (5)
		// Public Methods (5) 

		/// <summary>
		/// Translates the query expression into an SQL query and uses that query to create an SQL count query to 
		/// return the number of rows that would be returned in the query. 
		/// </summary>
		/// <param name="expression">The query expression to translate to a SQL statement.</param>
		/// <returns>An SQL query with an aggregate function (i.e. count(n)).</returns>
		/// <exception cref="ArgumentNullException">expression is a null reference.</exception>
		public override DbCommand CreateCountCommand(Expression expression) {
			// Rejects use after Dispose first, then a null expression, then an expression that has
			// no builder or no query type.
			if (_isDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.Disposed_Method, "CreateCountCommand", "SqlPersistenceProvider"));
			}
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			if (expression.Builder == null || expression.Builder.QueryType == null) {
				throw new ArgumentException(Resources.ExpressionMissingQueryType, "expression");
			}

			IList<Map> maps = null;
			// A query on BusinessObject itself counts all mappings. Any other type counts the
			// mappings whose entity type is that type or derives from it, so a base type includes
			// its derived types.
			if (expression.Builder.QueryType == typeof(BusinessObject)) {
				maps = Session.Schema.Mappings;
			}
			else {
				maps = new List<Map>();
				foreach (Map curMap in Session.Schema.Mappings) {
					if (expression.Builder.QueryType.IsAssignableFrom(curMap.Entity.EntityType))
						maps.Add(curMap);
				}
			}

			var command = CreateConnection().CreateCommand();
			// Abstract entity types are skipped. ExpandCountCommandForMap sets Builder.QueryType
			// to each map's own type, and each map is given its own clone of the expression.
			foreach (Map item in maps.Where(m => m.Entity.EntityType.IsAbstract == false)) {
				ExpandCountCommandForMap(expression.Clone() as Expression, command, item);
			}

			// Null means no map wrote any text, for instance when every mapped type is abstract or
			// when no map's where clause grew past its header.
			return command.CommandText.Length > 0?command:null;
		}

		/// <summary>
		/// Adds one subquery for map to command.CommandText and registers the parameters it uses.
		/// The base table name is the first alias. The builder and the expression share one
		/// map-to-alias dictionary, so aliases added while building joins or criteria are found
		/// through either of them.
		/// </summary>
		private void ExpandCountCommandForMap(Expression expression, DbCommand command, Map map) {
			var expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();
			expressionTree.Clear();

			var joins = new Collection<string>();
			var whereClause = new StringBuilder("\twhere\r\n\t");
			var parameters = new Dictionary<string, object>();
			expression.Builder.QueryType = map.Entity.EntityType;

			Table baseTable = map.Table;
			string alias = baseTable.Name;

			expressionTree.Clear();
			Pair<string, Dictionary<Map, string>> aliasData = Helper.UpdateExpressionTree(expressionTree, expression, alias);
			alias = aliasData.First;

			Dictionary<Map, string> maps = Helper.UpdateExpressionTree(expressionTree, expression.Builder, alias).Second = aliasData.Second;

			// Add the map if it isn't already there.
			maps.Add(map, map.Table.Name);

			// Check for inheritance; if this entity is inheriting from another entity, then
			// we must perform an inner-join on the two tables to get the resulting object.
			Stack<Map> inheritanceStack = Session.Schema.GetInheritanceStack(map);
			// The stack holds the map and the maps it inherits from. Each pass pops one map and
			// peeks the next, joining them through the next map's BasedOnRelationship, so a chain
			// of three maps produces two joins. A missing relationship throws.
			while (inheritanceStack.Count > 1) {
				Map first = inheritanceStack.Pop();
				Map second = inheritanceStack.Peek();
				Relationship relationship = second.BasedOnRelationship;
				if (relationship == null) {
					throw new PersistenceException(Resources.MissingBasedOnRelationship, second.Entity.EntityType.AssemblyQualifiedName);
				}

				string firstName;
				if (maps.ContainsKey(first)) {
					firstName = maps[first];
				}
				else {
					firstName = first.Table.Name;
					maps.Add(first, firstName);
				}

				string secondName;
				if (maps.ContainsKey(second)) {
					secondName = maps[second];
				}
				else {
					secondName = second.Table.Name;
					maps.Add(second, secondName);
				}

				// Each inheritance join is inserted at the front. This puts them in reverse pop
				// order and ahead of the joins that BuildWherePart appends later.
				joins.Insert(0, string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", first.Table.Name, firstName, relationship.ColumnJoin.ChildColumn.Name, secondName, relationship.ColumnJoin.ParentColumn.Name));
			}

			var orderAliases = new Dictionary<string, Dictionary<Table, string>>() { { alias, new Dictionary<Table, string>() } };
			orderAliases[alias].Add(map.Table, map.Table.Name);

			BuildWherePart(expression, alias, whereClause, parameters, joins, expressionTree);
			ExpandWhereForTransience(expression, whereClause, parameters, expressionTree);
			// The header is 9 characters, so text past index 12 means criteria were added. The
			// removal starts at the tab after the header's line break and takes 6 characters when
			// index 12 holds a carriage return, otherwise 4. A map whose where clause stays this
			// short adds nothing to the command.
			if (whereClause.Length > 12) {
				whereClause = whereClause.Remove(8, ((whereClause[12] == '\r') ? 6 : 4));

				var joinsPart = new StringBuilder();
				foreach (string join in joins) {
					joinsPart.AppendLine(join);
				}

				// The test is true when QueryLocation has no flag other than DataStore. Then each
				// map contributes a count(1) subquery, and the subqueries are combined with union
				// all. Otherwise each map selects its primary keys, and these are combined with
				// union, which drops duplicate rows. The first map writes its text alone, and each
				// later map appends after the existing text.
				if ((expression.Builder.QueryLocation & QueryLocations.DataStore) == expression.Builder.QueryLocation) {
					command.CommandText = string.Format(CultureInfo.InvariantCulture, command.CommandText.Length == 0 ? "(\r\n\tselect\r\n\t\tcount(1)\r\n\tfrom\r\n\t\t[{0}]\r\n\t{1}{2})" : "{3}\r\nunion all\r\n(\r\n\tselect\r\n\t\tcount(1)\r\n\tfrom\r\n\t\t[{0}]\r\n\t{1}{2})", baseTable.Name, joinsPart.ToString(), whereClause.Length > 9 ? whereClause.ToString() : string.Empty, command.CommandText);
				}
				else {
					command.CommandText = string.Format(CultureInfo.InvariantCulture, command.CommandText.Length == 0 ? "(\r\n\tselect\r\n\t\t[{0}].[{1}]\r\n\tfrom\r\n\t\t[{0}]\r\n\t{2}{3})" : "{4}\r\nunion\r\n(\r\n\tselect\r\n\t\t[{0}].[{1}]\r\n\tfrom\r\n\t\t[{0}]\r\n\t{2}{3})", baseTable.Name, baseTable.PrimaryKey.Name, joinsPart.ToString(), whereClause.Length > 9 ? whereClause.ToString() : string.Empty, command.CommandText);
				}

				// All maps share one command, so a parameter name already added by an earlier map
				// keeps its first value. Names that the text does not contain are left out.
				foreach (string key in parameters.Keys) {
					if (command.CommandText.Contains(key) && !command.Parameters.Contains(key)) {
						((SqlParameterCollection)command.Parameters).AddWithValue(key, parameters[key]);
					}
				}
			}
		}

		/// <summary>
		/// Takes an expression, translates it into a SQL query, and passes back a strongly-typed 
		/// data reader.
		/// </summary>
		/// <typeparam name="TBusinessObject">The object type represented in the results from the query.</typeparam>
		/// <param name="expression">The expression to execute.</param>
		/// <returns>A SqlDataReader with the BusinessObject type specified in TBusinessObject from the results of the query.</returns>
		/// <exception cref="ArgumentNullException">expression is a null reference.</exception>
		public override BusinessObjectReader<TBusinessObject> ExecuteReader<TBusinessObject>(Expression expression) {
			// InitializeExpression sets the session and, only when none is set, the query type.
			// TBusinessObject is therefore just the default, and a query type already on the
			// builder wins.
			if (_isDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.Disposed_Method, "ExecuteReader", "SqlPersistenceProvider"));
			}
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			InitializeExpression(expression, typeof(TBusinessObject));
			return new SqlBusinessObjectReader<TBusinessObject>(this, Session, expression);
		}

		/// <summary>
		/// Executes a SQL query within the persistence data store and return the results in a 
		/// strongly-typed <see cref="SqlBusinessObjectReader{TBusinessObject}">SqlBusinessObjectReader</see>. Any
		/// SQL command can be passed to this method and a strongly-typed reader will be passed back
		/// in response. However, the SqlCommand must be formatted in the type-aliased way that the
		/// DORVATO system returns data to parse the returned data correctly.
		/// </summary>
		/// <typeparam name="TBusinessObject">The object type represented in the results from the query. This can be BusinessObject to return a wide range of types.</typeparam>
		/// <param name="command">The SQL statement to fire off across the server.</param>
		/// <returns>A SqlBusinessObjectReader with the BusinessObject type specified in TBusinessObject from the results of the query.</returns>
		/// <exception cref="System.ArgumentNullException">command is a null reference.</exception>
		public SqlBusinessObjectReader<TBusinessObject> ExecuteReader<TBusinessObject>(SqlCommand command) where TBusinessObject : BusinessObject {
			// The command reaches the reader unchanged, so its text must already use the column
			// aliases that the reader parses.
			if (_isDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.Disposed_Method, "ExecuteReader", "SqlPersistenceProvider"));
			}
			if (command == null) {
				throw new ArgumentNullException("command");
			}
			return new SqlBusinessObjectReader<TBusinessObject>(this, Session, command);
		}

		/// <summary>
		/// Walks into the right-hand side of relation expressions and into the inner expression of
		/// order expressions. IsNull and IsNotNull have no right-hand side to initialize and are
		/// skipped.
		/// </summary>
		private void InitializeExpression(Expression expression, Type type) {
			expression.Builder.Session = Session;
			if (expression.Builder.QueryType == null) {
				expression.Builder.QueryType = type;
			}
			RelationExpression relation = expression as RelationExpression;

			if (relation != null) {
				switch (relation.Operator.Operator) {
					case (ExpressionOperators.IsNull):
						break;
					case (ExpressionOperators.IsNotNull):
						break;
					default:
						InitializeExpression(relation.RightHandSide, type);
						break;
				}
				return;
			}
			OrderExpression order = expression as OrderExpression;
			if (order != null) {
				InitializeExpression(order.OrderByExpression, type);
			}
		}
		#endregion
		#region Methods (4)

		// Internal Methods (1) 

		internal SqlCommand CreateFetchAllCommand(Expression expression, int pageIndex, int pageSize) {
			// Builds the select for the queried map: every column of each map in its inheritance
			// chain, aliased as tableAlias_column, plus the type column, the where part and, when
			// unpaged, the order part. A missing map throws.
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			if (expression.Builder == null || expression.Builder.QueryType == null) {
				throw new ArgumentException("Parameter 'expression' is invalid: it was either not built with an ExpressionBuilder or the QueryType property of the Builder is not set", "expression");
			}

			// Determine the column list via the type of entity to return.
			var columns = new StringBuilder();
			var joins = new Collection<string>();
			var where = new StringBuilder("where\r\n\t");
			var parameters = new Dictionary<string, object>();
			Entity entity = Session.Schema.EntitySchema.FindEntity(expression.Builder.QueryType);
			Map map = Session.Schema.FindMap(entity);
			if (map == null) {
				throw new PersistenceException("Missing required Map for '{0}'", expression.Builder.QueryType.AssemblyQualifiedName);
			}

			string alias = map.Table.Name;

			var expressionTree = new Dictionary<Expression, Pair<string, Dictionary<Map, string>>>();
			// The queried table name is the root alias. The builder shares the expression's
			// map-to-alias dictionary, so aliases added by later criteria apply to both.
			Pair<string, Dictionary<Map, string>> aliasData = Helper.UpdateExpressionTree(expressionTree, expression, alias);
			Helper.UpdateExpressionTree(expressionTree, expression.Builder, alias).Second = aliasData.Second;

			Dictionary<Map, string> maps = aliasData.Second;

			Stack<Map> inheritanceStack = Session.Schema.GetInheritanceStack(map);
			// Every map on the stack is popped, including the last one, so each contributes its
			// columns. A join is made only while another map remains to link to, through that next
			// map's BasedOnRelationship.
			while (inheritanceStack.Count != 0) {
				Map inheritanceMap = inheritanceStack.Pop();
				if (!maps.ContainsKey(inheritanceMap)) {
					maps.Add(inheritanceMap, inheritanceMap.Table.Name);
				}
				string tableAlias = maps[inheritanceMap];

				foreach (Column column in inheritanceMap.Table.Columns) {
					columns.AppendFormat("\t[{0}].[{1}] as {0}_{1},\r\n", tableAlias, column.Name);
				}

				if (inheritanceStack.Count != 0) {
					Relationship relationship = inheritanceStack.Peek().BasedOnRelationship;
					if (relationship == null) {
						throw new PersistenceException(Resources.MissingBasedOnRelationship, inheritanceStack.Peek().Entity.EntityType.AssemblyQualifiedName);
					}

					Map peekedMap = inheritanceStack.Peek();
					if (!maps.ContainsKey(peekedMap)) {
						maps.Add(peekedMap, peekedMap.Table.Name);
					}
					string otherTableAlias = maps[peekedMap];

					string join = string.Format(CultureInfo.InvariantCulture, "join [{0}] [{1}] on [{1}].[{2}] = [{3}].[{4}]", inheritanceMap.Table.Name, tableAlias, relationship.ColumnJoin.ChildColumn.Name, otherTableAlias, relationship.ColumnJoin.ParentColumn.Name);
					// A join is skipped when an existing join ends with the same text, ignoring
					// case.
					if (!joins.Any(j => j.EndsWith(join, StringComparison.OrdinalIgnoreCase))) {
						joins.Add(join);
					}
				}
			}

			// When derived maps exist, the type column is built over all of them, which may add
			// joins; otherwise the type comes from the single entity.
			var transientMaps = Session.Schema.GetDerivedMaps(map) as List<Map>;
			if (transientMaps.Count > 0) {
				Helper.CreateTypeColumnForMultipleMaps(columns, joins, maps, entity, transientMaps);
			}
			else {
				Helper.CreateTypeColumnForSingleMap(columns, entity);
			}

			var order = expression as OrderExpression;
			// The queried map's alias is read back from the shared dictionary, because building
			// the tree may have given it another name.
			alias = maps[map];

			if (expression != null) {
				BuildWherePart(expression, alias, where, parameters, joins, expressionTree);
				ExpandWhereForTransience(expression, where, parameters, expressionTree);
				// Unpaged, the order part is written into the where builder here. Paged,
				// BuildCommand builds it separately, because it goes inside ROW_NUMBER.
				if (pageSize < 1) {
					BuildOrderByPart(order, alias, joins, columns, where, parameters, expressionTree);
				}
			}

			// Null is returned instead of a command when the column list is five characters or
			// shorter.
			if (columns.Length <= 5) {
				return null;
			}

			var command = CreateConnection().CreateCommand() as SqlCommand;
			BuildCommand(command, pageIndex, pageSize, columns, order, alias, joins, map, where, parameters, expressionTree);

			// Only parameters whose name appears in the command text are added; BuildCommand has
			// already added the paging parameters.
			foreach (string key in parameters.Keys) {
				if (command.CommandText.Contains(key)) {
					command.Parameters.AddWithValue(key, parameters[key]);
				}
			}

			return command;
		}

		/// <summary>
		/// Writes the final command text. Both branches drop the last three characters of the
		/// column list, which are the trailing comma and line break. They trim the where clause the
		/// same way as the count path, from the tab after its line break, one index earlier because
		/// this header has no leading tab.
		/// </summary>
		private void BuildCommand(SqlCommand command, int pageIndex, int pageSize, StringBuilder columns, OrderExpression expression, string criterionPath, Collection<string> joins, Map map, StringBuilder where, Dictionary<string, object> commandParameters, Dictionary<Expression, Pair<string, Dictionary<Map, string>>> expressionTree) {
			var joinsPart = new StringBuilder();
			if (pageSize < 1) {
				columns.Remove(columns.Length - 3, 3);
				foreach (string join in joins) {
					joinsPart.AppendLine(join);
				}

				if (where.Length > 12) {
					where = where.Remove(7, ((where[11] == '\r') ? 6 : 4));
				}
				// Store all the values as aliases so that when passing the results back up in a strongly-typed
				// data reader, each column can easily determined which entity and which property that value is 
				// for.
				command.CommandText = string.Format(CultureInfo.InvariantCulture, "select\r\n{0}\r\nfrom\r\n    [{1}] [{1}]\r\n{2}{3}\r\norder by\r\n\tDORVATO_Type", columns.ToString(), map.Table.Name, joinsPart.ToString(), where.Length > 9 ? where.ToString() : string.Empty);
				return;
			}

			// The order part from BuildOrderByPart loses its first 11 characters, and its line
			// breaks become spaces so it fits inside OVER (ORDER BY ...). With no order part, rows
			// are ordered by DORVATO_Type, and CURRENT_TIMESTAMP is always added as a last sort
			// key.
			string orderBy = "DORVATO_Type asc";
			var orderExpBuilder = new StringBuilder();
			BuildOrderByPart(expression, criterionPath, joins, columns, orderExpBuilder, commandParameters, expressionTree);
			if (orderExpBuilder.Length > 11) {
				orderBy = orderExpBuilder.Remove(0, 11).Replace("\r\n\t", " ").ToString();
			}

			columns.Remove(columns.Length - 3, 3);

			foreach (string join in joins) {
				joinsPart.AppendLine(join);
			}

			if (where.Length > 12) {
				where = where.Remove(7, ((where[11] == '\r') ? 6 : 4));
			}

			// Store all the values as aliases so that when passing the results back up in a strongly-typed
			// data reader, each column can easily determined which entity and which property that value is 
			// for.
			command.CommandText = string.Format(CultureInfo.InvariantCulture, "WITH __actualSet AS \r\n( \r\n\tSELECT\r\n\t\t* \r\n\t\t,ROW_NUMBER() OVER (ORDER BY {0}, CURRENT_TIMESTAMP ASC) AS __rowcnt \r\n\tFROM \r\n\t(\r\n\t\tselect\r\n\t\t\t{1}\r\n\t\tfrom\r\n\t\t\t[{2}] [{2}]\r\n\t\t{3}{4}\r\n\t) AS _tmpSet\r\n) \r\nSELECT\r\n\t*\r\nFROM\r\n\t__actualSet \r\nWHERE\r\n\t[__rowcnt] > @rowNumberLastRowOfPreviousPage \r\nAND [__rowcnt] <= @rowNumberLastRowOfPage\r\nORDER BY\r\n\t[__rowcnt] ASC", orderBy, columns.Replace("\r\n", "\r\n\t\t").ToString(), map.Table.Name, joinsPart.ToString().Replace("\r\n", "\r\n\t\t"), (where.Length > 9 ? where.Remove(where.Length - 2, 2).ToString() : string.Empty).Replace("\r\n", "\r\n\t\t"));
			// ROW_NUMBER counts from 1, and pageIndex is zero-based. For example, pageIndex 2 with
			// pageSize 10 gives bounds 20 and 30, which select rows 21 through 30.
			command.Parameters.AddWithValue("@rowNumberLastRowOfPreviousPage", pageIndex * pageSize);
			command.Parameters.AddWithValue("@rowNumberLastRowOfPage", pageIndex * pageSize + pageSize);
		}
		#endregion
	}
}
