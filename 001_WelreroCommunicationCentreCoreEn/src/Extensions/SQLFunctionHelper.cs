using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Runs stored selections and profile functions on the configured database (see SqlHelper).
    /// </summary>
    public class SQLFunctionHelper
    {
        /// <summary>
        /// Runs the SQL with @param set to param (when given). With idList, returns the first column
        /// of every row as a List&lt;Guid&gt;; else the first column of the first row, or null.
        /// </summary>
        public object ExecuteSQLQuery(string sql, string param, bool idList)
        {
            var parameters = new Dictionary<string, object>();
            if (param != null)
            {
                parameters.Add("param", param);
            }
            DataTable table = SqlHelper.ExecuteSqlStatement(sql, parameters);
            if (idList)
            {
                return table.Rows.Cast<DataRow>().Select(row => row[0] is Guid id ? id : new Guid(row[0].ToString())).ToList();
            }
            return table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }

        /// <summary>
        /// The profile of a business object of the given kind ("person", "organization", "group",
        /// "meeting", "membership"): the JSON that the SQL function dbo.{kind}Profile(@id,
        /// @supplierName) returns, read into an object; null when it returns nothing.
        /// </summary>
        public object GetViewByFunction(string kind, string supplierName, Guid id)
        {
            var parameters = new Dictionary<string, object> { { "id", id }, { "supplierName", supplierName } };
            DataTable table = SqlHelper.ExecuteSqlStatement(string.Format("SELECT dbo.{0}Profile(@id, @supplierName)", SqlHelper.PreventInjection(kind)), parameters);
            return table.Rows.Count == 0 || table.Rows[0].IsNull(0) ? null : JsonConvert.DeserializeObject(table.Rows[0][0].ToString());
        }
    }
}
