/*
 * Serves configurable list views, each one described by a stored definition, to a client.
 * GetDefinition loads a definition through the repository and maps it to a DTO.
 * GetPagedViewResults builds on that: it checks the definition, turns each submitted field value
 * into a bracketed filter clause plus query parameters, appends them to the view SQL, runs a count
 * query and a ROW_NUMBER page query through SqlHelper, and returns any exception as a single data
 * row. GetPagedViewHeaders reads column names from the view SQL, and GetListItems supplies choice
 * lists from SQL, a Boolean pair or an enum. Dispose releases the repository created in the
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade.SPFx
{
	[ExcludeFromCodeCoverage]
	public class WelreroPartFacade
	{
		/// <summary>
		/// Created once per facade and released only through Dispose.
		/// </summary>
		private readonly Repository<WelreroPartDefinition> welreroPartRepository;

		public WelreroPartFacade()
		{
			welreroPartRepository = new Repository<WelreroPartDefinition>();
		}

		/// <summary>
		/// Get a view definition
		/// </summary>
		/// <param name="definitionId"></param>
		/// <returns></returns>
		public async Task<WelreroPartDefinitionDTO> GetDefinition(Guid definitionId)
		{
			// Loaded without change tracking; a missing definition throws here, before AutoMapper
			// maps it.
			WelreroPartDefinition welreroPartDefinition = await welreroPartRepository.GetByIdNoTracking(wpi => wpi.Id == definitionId);

			if (welreroPartDefinition == null)
			{
				throw new InvalidOperationException("No definition could be found using the specified Id");
			}

			return Mapper.Map<WelreroPartDefinitionDTO>(welreroPartDefinition);
		}

        /// <summary>
        /// Get a data table that only contains the data of the current page in the data table
        /// </summary>
        /// <param name="getResultsDTO">contains all page information</param>
        /// <param name="userName">current login name</param>
        /// <param name="partyId">optional id of the party</param>
        /// <returns></returns>
        public async Task<DataTableResultsDTO> GetPagedViewResults(WelreroPartGetResultsDTO getResultsDTO, string userName = null, Guid? partyId = null)
		{
			DataTableResultsDTO dataTableResults;

			try
			{
				// Any exception from here on, including a missing definition, ends in the catch
				// below and comes back as one error row, not as a thrown exception.
				WelreroPartDefinitionDTO welreroPartDefinition = await GetDefinition(getResultsDTO.WelreroPartDefinitionId);
				if (welreroPartDefinition == null)
				{
					throw new InvalidOperationException(string.Format("Couldn't find a definition with the ID '{0}'", getResultsDTO.WelreroPartDefinitionId));
				}

				string viewDefinitionSqlClean = welreroPartDefinition.ViewDefinitionSql;
				if (string.IsNullOrWhiteSpace(viewDefinitionSqlClean))
				{
					throw new InvalidOperationException(string.Format("View definition SQL is missing from definition '{0}'", welreroPartDefinition.Name));
				}
				if (string.IsNullOrWhiteSpace(welreroPartDefinition.SortColumnName))
				{
					throw new InvalidOperationException(string.Format("Sort column name is missing from definition '{0}'", welreroPartDefinition.Name));
				}
				if (string.IsNullOrWhiteSpace(welreroPartDefinition.Type))
				{
					throw new InvalidOperationException(string.Format("Type is missing from definition '{0}'", welreroPartDefinition.Name));
				}

				List<string> viewDefinitionQueryWhereLines = new List<string>();
				Dictionary<string, object> queryParameters = new Dictionary<string, object>();

				// Placeholders are detected case-insensitively but added under fixed names; a null
				// user name is sent as an empty string.
				string viewSqlLower = viewDefinitionSqlClean.ToLower();
				if (viewSqlLower.Contains("@username"))
				{
					queryParameters.Add("@Username", userName ?? "");
				}
				// A query that refers to @PartyId cannot run without a party id, so a missing one
				// throws here.
				if (viewSqlLower.Contains("@partyid"))
				{
					if (partyId == null)
					{
						throw new Exception("PartyId could not be determined for this query");
					}

					queryParameters.Add("@PartyId", partyId.ToString());
				}

				if (getResultsDTO.FieldValues != null)
				{
					foreach (var fieldValue in getResultsDTO.FieldValues)
					{
						// Submitted values are matched to definition fields by ParameterName; an
						// unknown name throws and no part of the query is run.
						WelreroPartFieldDTO field = welreroPartDefinition.Fields.FirstOrDefault(fld => fld.ParameterName == fieldValue.Name);
						if (field == null)
						{
							throw new InvalidOperationException("No field found within definition '" + welreroPartDefinition.Name + "' with the parameter name '" + fieldValue.Name + "'");
						}

						string fieldSearchQuerySql = field.SearchQuerySql;
						if (string.IsNullOrWhiteSpace(fieldSearchQuerySql))
						{
							throw new InvalidOperationException(string.Format("Search query SQL is missing from field '{0}'", field.Name));
						}

						// Each clause is later wrapped in its own parentheses and joined with AND,
						// so the counts of "(" and ")" must match for it not to alter the clauses
						// around it.
						int leftParenthesisAmount = fieldSearchQuerySql.Count(chr => chr == '(');
						int rightParenthesisAmount = fieldSearchQuerySql.Count(chr => chr == ')');
						if (leftParenthesisAmount > rightParenthesisAmount)
						{
							throw new Exception("Compound statement of '" + fieldValue.Name + "' has not been closed correctly (right parenthesis -> ')' is missing)");
						}
						if (leftParenthesisAmount < rightParenthesisAmount)
						{
							throw new Exception("'" + fieldValue.Name + "' has too many right parentheses -> ')'");
						}

						// A range field uses two parameters, the parameter name with "1" for the
						// lower bound and with "2" for the upper; when both bounds are blank the
						// field is skipped and adds no clause.
						if (field.IsBetween)
						{
							if (!string.IsNullOrWhiteSpace(fieldValue.LowerBound) || !string.IsNullOrWhiteSpace(fieldValue.UpperBound))
							{
								string fieldSearchQuerySqlLower = field.SearchQuerySql.ToLower();
								string fieldParameterNameLower = field.ParameterName.ToLower();

								string errorMessage = "The search query SQL of '{0}' does not contain the parameter name '{1}'.";

								if (!fieldSearchQuerySqlLower.ToLower().Contains("@" + fieldParameterNameLower + "1"))
								{
									errorMessage = string.Format(errorMessage, field.Name, (field.ParameterName + "1"));
									throw new InvalidOperationException(errorMessage);
								}
								if (!fieldSearchQuerySqlLower.ToLower().Contains("@" + fieldParameterNameLower + "2"))
								{
									errorMessage = string.Format(errorMessage, field.Name, (field.ParameterName + "2"));
									throw new InvalidOperationException(errorMessage);
								}

								object minValue = null;
								object maxValue = null;
								Type fieldDataType = field.DataType;
								if (fieldDataType == typeof(DateTime))
								{
									// Empty date bounds default to a day after the lowest SQL
									// Server datetime value and to DateTime.MaxValue, both as
									// strings in the current culture.
									minValue = new DateTime(1753, 1, 2).ToString();
									maxValue = DateTime.MaxValue.ToString();

									if (fieldValue.LowerBound != null)
									{
										fieldValue.LowerBound = DateTime.Parse(fieldValue.LowerBound).ToString();
									}

									if (fieldValue.UpperBound != null)
									{
										// A date-only upper bound becomes 23:59:59 on that day, so
										// the whole last day falls inside the range.
										fieldValue.UpperBound = DateTime.Parse(fieldValue.UpperBound).AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
									}
								}
								else
								{
									// Other types take their bounds from public static MinValue
									// and MaxValue fields, e.g. Int32 gives -2147483648 and
									// 2147483647; a type without them leaves null.
									FieldInfo fieldMinValue = fieldDataType.GetField("MinValue");
									FieldInfo fieldMaxValue = fieldDataType.GetField("MaxValue");

									if (fieldMinValue != null)
									{
										minValue = fieldMinValue.GetValue(fieldDataType);
									}

									if (fieldMaxValue != null)
									{
										maxValue = fieldMaxValue.GetValue(fieldDataType);
									}
								}

								object lowerBound = fieldValue.LowerBound;
								object upperBound = fieldValue.UpperBound;

								if (string.IsNullOrWhiteSpace(fieldValue.LowerBound))
								{
									lowerBound = minValue;
								}
								if (string.IsNullOrWhiteSpace(fieldValue.UpperBound))
								{
									upperBound = maxValue;
								}

								queryParameters.Add(field.ParameterName + "1", lowerBound);
								queryParameters.Add(field.ParameterName + "2", upperBound);
							}
							else
							{
								continue;
							}
						}
						else
						{
							Type fieldDataType = field.DataType;

							// A single-value field must use its own @parameter name in its search
							// SQL.
							if (!field.SearchQuerySql.ToLower().Contains("@" + field.ParameterName.ToLower()))
							{
								throw new InvalidOperationException(string.Format("The search query SQL of '{0}' does not contain the parameter name '{1}'.", field.Name, field.ParameterName));
							}

							if (fieldDataType == typeof(DateTime))
							{
								// picker gives day/month/year as input and query is expecting month/day/year.
								var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
								if (fieldValue.Value != null)
								{
									// The date is parsed as day/month/year and written back in the
									// current culture, the form that the second parse further down
									// reads.
									fieldValue.Value = DateTime.Parse(fieldValue.Value, cultureInfo).ToString();
								}
							}
							// Example: ParameterName "Status" with Values ["a", "b"] adds Status1
							// = "a" and Status2 = "b" and rewrites "@Status" in the SQL to
							// "(@Status1, @Status2)", keeping the parentheses already there when
							// the SQL has "(@Status)".
							if (field.ControlType == WelreroPartControlType.MultipleChoice)
							{
								// multiple choice is expecting for "@Parameter1 ,@Parameter2, etc"
								int parameterIndex = 1;
								List<string> multipleChoiceQueryParamaters = new List<string>();
								foreach (string multipleChoiceValue in fieldValue.Values)
								{
									queryParameters.Add(field.ParameterName + (parameterIndex), multipleChoiceValue);
									multipleChoiceQueryParamaters.Add("@" + field.ParameterName + (parameterIndex));
									parameterIndex++;
								}

								string multipleChoiceValuesString = string.Join(", ", multipleChoiceQueryParamaters);
								string normalizedSearchQuerySqlLower = Regex.Replace(field.SearchQuerySql.ToLower(), @"\s+", "");
								if (normalizedSearchQuerySqlLower.Contains("(@" + field.ParameterName.ToLower() + ")"))
								{
									//do not use parentheses if they are already provided
								}
								else
								{
									//use parentheses if user forgot to provide them
									multipleChoiceValuesString = "(" + multipleChoiceValuesString + ")";
								}

								string parameterSearchString = "@" + field.ParameterName.ToLower();
								// The replacement ignores case, so every spelling of the
								// placeholder in the clause is rewritten.
								fieldSearchQuerySql = Regex.Replace(fieldSearchQuerySql, parameterSearchString, multipleChoiceValuesString, RegexOptions.IgnoreCase);
							}
							else if (fieldDataType == typeof(DateTime))
							{
								queryParameters.Add(field.ParameterName, DateTime.Parse(fieldValue.Value).ToString());
							}
							else
							{
								queryParameters.Add(field.ParameterName, fieldValue.Value);
							}
						}

						// Only clauses that passed the checks above reach the WHERE list.
						viewDefinitionQueryWhereLines.Add("(" + fieldSearchQuerySql + ")");
					}
				}

				if (viewDefinitionQueryWhereLines.Count > 0)
				{
					// When the view SQL already has a top-level WHERE the clauses are joined to it
					// with AND; otherwise a new WHERE is started.
					if (HasOuterWhere(viewDefinitionSqlClean))
					{
						viewDefinitionSqlClean += "\n\t\tAND\t";
					}
					else
					{
						viewDefinitionSqlClean += "\n\t\tWHERE\n\t\t\t";
					}
					viewDefinitionSqlClean += string.Join("\nAND\t", viewDefinitionQueryWhereLines);
				}

				string viewDefinitionCountQuerySql = viewDefinitionSqlClean;

				// The filtered SQL runs as a CTE so its rows can be counted; the view must
				// therefore return a column named Id.
				string countViewRecordsSql = string.Format("WITH [ViewDefinitionSql] AS\n\t({0})\nSELECT\n\tCOUNT(Id) AS RecordCount\nFROM\n\t[ViewDefinitionSql]",
					viewDefinitionCountQuerySql);

				// The first row of the result holds the count.
				int recordCount = Convert.ToInt32(SqlHelper.GetSqlResultList(countViewRecordsSql, queryParameters)[0]["RecordCount"]);

				// The placeholders take sort column, sort direction, the filtered SQL, and first
				// and last row number, both inclusive and counted from 1.
				string viewDefinitionPageQuerySql = "SELECT * \n" +
					"FROM (\n" +
					"	SELECT *, ROW_NUMBER() OVER (ORDER BY {0} {1}) AS 'RowNumber'\n" +
					"	FROM (\n" +
					"	{2}\n" +
					"	) dt\n" +
					") temptable\n" +
					"WHERE RowNumber BETWEEN {3} AND {4}\n" +
					"ORDER BY RowNumber";

				string sortColumnName;
				// A requested sort column is used only if it is one word or one bracketed name,
				// such as "Name" or "[Created on]"; anything else falls back to the definition's
				// column.
				if (!String.IsNullOrWhiteSpace(getResultsDTO.SortColumnName) && Regex.IsMatch(getResultsDTO.SortColumnName, @"^(\w+|\[[^\[\]]+\])$"))
				{
					sortColumnName = getResultsDTO.SortColumnName;
				}
				else
				{
					sortColumnName = welreroPartDefinition.SortColumnName;
				}

				string sortDirection;
				// Likewise only "asc" or "desc", in any case and with surrounding spaces, replaces
				// the definition's direction.
				if (!string.IsNullOrWhiteSpace(getResultsDTO.SortDirection) && Regex.IsMatch(getResultsDTO.SortDirection, @"^\s*(asc|desc)\s*$", RegexOptions.IgnoreCase))
				{
					sortDirection = getResultsDTO.SortDirection;
				}
				else
				{
					sortDirection = welreroPartDefinition.SortDirection;
				}

				// PageIndex counts from zero: PageIndex 2 with PageSize 10 selects rows 21 to 30.
				int startIndex = (getResultsDTO.PageIndex * getResultsDTO.PageSize);

				int sqlStartIndex = startIndex + 1;
				int sqlEndIndex = startIndex + getResultsDTO.PageSize;

				List<Dictionary<string, string>> safeData = SqlHelper.GetSqlResultList(string.Format(viewDefinitionPageQuerySql, sortColumnName, sortDirection, viewDefinitionSqlClean, sqlStartIndex, sqlEndIndex), queryParameters);
				// An empty page still gets one row, keyed by a single space, holding the
				// no-results message.
				if (safeData.Count == 0)
				{
					Dictionary<string, string> message = new Dictionary<string, string>();
					message.Add(" ", "Er zijn geen resultaten om weer te geven.");
					safeData.Add(message);
				}

				// Example: 25 records at PageSize 10 gives 3 pages; page index 2 has 25 % 10 = 5
				// rows, while 20 records leave a remainder of 0, so the last page counts a full
				// 10. A PageSize of 0 throws in this division and ends in the error result.
				int totalPages = (int)Math.Ceiling((decimal)recordCount / (decimal)getResultsDTO.PageSize);
				int currentPageRecordCount;
				if (getResultsDTO.PageIndex == totalPages - 1)
				{
					int remainingRecordCount = recordCount % getResultsDTO.PageSize;
					currentPageRecordCount = remainingRecordCount == 0 ? getResultsDTO.PageSize : remainingRecordCount;
				}
				else
				{
					currentPageRecordCount = getResultsDTO.PageSize;
				}

				// recordsFiltered holds the row count of this page only, recordsTotal the count of
				// all filtered rows.
				dataTableResults = new DataTableResultsDTO()
				{
					recordsFiltered = currentPageRecordCount,
					recordsTotal = recordCount,
					data = safeData
				};
			}

			catch (Exception ex)
			{
				// The error row uses the keys ExceptionMessage, InnerException and StackTrace, the
				// same names GetPagedViewHeaders returns when it fails, and both counts are set to
				// 1 to match.
				List<Dictionary<string, string>> safeData = new List<Dictionary<string, string>>();
				Dictionary<string, string> errorMessage = new Dictionary<string, string>();
				errorMessage.Add("ExceptionMessage", ex.Message);
				errorMessage.Add("InnerException", ex.InnerException?.Message);
				errorMessage.Add("StackTrace", ex.StackTrace);
				safeData.Add(errorMessage);

				dataTableResults = new DataTableResultsDTO()
				{
					recordsFiltered = 1,
					recordsTotal = 1,
					data = safeData
				};
			}

			return dataTableResults;
		}

		/// <summary>
		/// Get the header names from the search view's sql query.
		/// </summary>
		/// <param name="getResultsDTO">definition id and other paging information</param>
		/// <returns></returns>
		public async Task<string[]> GetPagedViewHeaders(WelreroPartGetResultsDTO getResultsDTO)
		{
			try
			{
				WelreroPartDefinitionDTO welreroPartDefinition = await GetDefinition(getResultsDTO.WelreroPartDefinitionId);
				if (welreroPartDefinition == null)
				{
					throw new InvalidOperationException(string.Format("Couldn't find a definition with the ID '{0}'", getResultsDTO.WelreroPartDefinitionId));
				}

				if (string.IsNullOrWhiteSpace(welreroPartDefinition.ViewDefinitionSql))
				{
					throw new InvalidOperationException(string.Format("View definition SQL is missing from definition '{0}'", welreroPartDefinition.Name));
				}
				if (string.IsNullOrWhiteSpace(welreroPartDefinition.SortColumnName))
				{
					throw new InvalidOperationException(string.Format("Sort column name is missing from definition '{0}'", welreroPartDefinition.Name));
				}
				if (string.IsNullOrWhiteSpace(welreroPartDefinition.Type))
				{
					throw new InvalidOperationException(string.Format("Type is missing from definition '{0}'", welreroPartDefinition.Name));
				}

				//make sure that username and partyid are not null
				string searchViewDefinition = Regex.Replace(welreroPartDefinition.ViewDefinitionSql, "@Username", "''", RegexOptions.IgnoreCase);
				// The placeholders become literal values, an empty string and the all-zero Guid,
				// so the view SQL can be run without parameters just to read its column names.
				searchViewDefinition = Regex.Replace(searchViewDefinition, "@PartyId", "'" + Guid.Empty.ToString() + "'", RegexOptions.IgnoreCase);

				return SqlHelper.GetColumnNamesFromSqlCommand(searchViewDefinition);
			}
			catch (Exception ex)
			{
				List<Dictionary<string, string>> safeData = new List<Dictionary<string, string>>();
				Dictionary<string, string> errorMessage = new Dictionary<string, string>();
				errorMessage.Add("ExceptionMessage", ex.Message);
				errorMessage.Add("InnerException", ex.InnerException?.Message);
				errorMessage.Add("StackTrace", ex.StackTrace);
				safeData.Add(errorMessage);

				// On failure the headers match the keys of the error row that GetPagedViewResults
				// returns.
				return new string[] { "ExceptionMessage", "InnerException", "StackTrace" };
			}
		}

		public async Task<List<Dictionary<string, string>>> GetListItems(Guid fieldId)
		{
			// The field uses its own repository, released right after the single lookup.
			Repository<WelreroPartField> welreroPartFieldrepository = new Repository<WelreroPartField>();

			var field = await welreroPartFieldrepository.GetByIdNoTracking(wpi => wpi.Id == fieldId);
			welreroPartFieldrepository.Dispose(true);

			if (field == null)
			{
				throw new InvalidOperationException("No definition could be found using the specified Id");
			}

			List<Dictionary<string, string>> data;

			if (string.IsNullOrEmpty(field.ListItemsSql))
			{
				data = new List<Dictionary<string, string>>();
				// A Boolean field without list SQL gets two fixed items, "false" and "true", named
				// by the localized No and Yes resources.
				if (field.DataType == "Boolean")
				{
					var obj = new Dictionary<string, string>();
					obj.Add("Id", "false");
					obj.Add("Name", Properties.Resources.ResourceManager.GetString("No", System.Globalization.CultureInfo.CurrentUICulture));
					data.Add(obj);

					obj = new Dictionary<string, string>();
					obj.Add("Id", "true");
					obj.Add("Name", Properties.Resources.ResourceManager.GetString("Yes", System.Globalization.CultureInfo.CurrentUICulture));
					data.Add(obj);
				}

				if (field.DataType != "Boolean")
				{
					// Other fields without list SQL must name an enum in the assembly given in the
					// type string; if none is found the call throws.
					Type enumType = Type.GetType("Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums." + field.ParameterName + ", TalvoLix.Application.Core.EntityCore");
					if (enumType == null)
					{
						throw new InvalidOperationException(field.ParameterName + " is not an enum and no list items sql has been specified");
					}

					var sortedList = new SortedList();
					// Each public static field is one enum member; items are keyed by localized
					// text, so the SortedList orders them alphabetically and throws on two members
					// with the same text.
					foreach (FieldInfo currentField in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
					{
						string fieldItemString = TypeHelper.LocalizeEnum(enumType.Name, currentField.Name);
						sortedList.Add(fieldItemString, currentField.Name);
					}

					data = new List<Dictionary<string, string>>();
					foreach (DictionaryEntry item in sortedList)
					{
						var obj = new Dictionary<string, string>();
						// Id is the member name and Name its localized text.
						obj.Add("Id", item.Value as string);
						obj.Add("Name", item.Key as string);
						data.Add(obj);
					}
				}
			}
			else
			{
				// Lower-cased with whitespace collapsed, so the column checks below are simple
				// substring tests.
				var sql = Regex.Replace(field.ListItemsSql.ToLower(), @"\s+", " ");
				bool hasId = sql.Contains("as id") || sql.Contains("[id]") || sql.Contains("select id");
				bool hasName = sql.Contains("as name") || sql.Contains("[name]") || sql.Contains(", name");
				if (!hasId)
				{
					throw new InvalidOperationException("The list items SQL doesn't specify a column Id.");
				}
				if (!hasName)
				{
					throw new InvalidOperationException("The list items SQL doesn't specify a column Name.");
				}
				if (!sql.Contains("order by"))
				{
					// Without an ORDER BY the items are sorted by their second column.
					field.ListItemsSql += "\nORDER BY\n\t2 ASC";
				}

				var parameters = new Dictionary<string, object>();
				data = SqlHelper.GetSqlResultList(field.ListItemsSql, parameters);
				// An empty result is returned as is; otherwise the first row must have Id and Name
				// columns.
				if (data.Count > 0)
				{
					if (!data[0].ContainsKey("Id"))
					{
						throw new InvalidOperationException("The list items SQL result doesn't contain a column Id.");
					}
					if (!data[0].ContainsKey("Name"))
					{
						throw new InvalidOperationException("The list items SQL result doesn't contain a column Name.");
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Disposes resources which need disposing
		/// </summary>
		/// <param name="disposing"></param>
		public void Dispose(bool disposing)
		{
			// Callers call this when done to release the repository made in the constructor.
			welreroPartRepository.Dispose(disposing);
		}

		/// <summary>
		/// Reports whether the SQL has a WHERE keyword outside all parentheses, quoted strings and
		/// bracketed names; "SELECT * FROM (SELECT * FROM t WHERE x = 1) d" gives false, "SELECT *
		/// FROM t WHERE x = 1" gives true.
		/// </summary>
		private static bool HasOuterWhere(string sql)
		{
			int depth = 0;
			char closing = '\0';
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				// Inside a quoted string or bracketed name every character is skipped until its
				// closing character.
				if (closing != '\0')
				{
					if (c == closing) closing = '\0';
					continue;
				}
				if (c == '\'') closing = '\'';
				else if (c == '"') closing = '"';
				else if (c == '[') closing = ']';
				else if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (depth == 0 && string.Compare(sql, i, "WHERE", 0, 5, StringComparison.OrdinalIgnoreCase) == 0
					&& (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '@' || sql[i - 1] == '#'))
					&& (i + 5 >= sql.Length || !(char.IsLetterOrDigit(sql[i + 5]) || sql[i + 5] == '_')))
				{
					// Matches WHERE only at depth 0 and as a whole word: not after a letter,
					// digit, _, @ or #, and not before a letter, digit or _.
					return true;
				}
			}
			return false;
		}

	}
}
