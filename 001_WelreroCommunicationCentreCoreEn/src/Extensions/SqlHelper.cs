using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Runs SQL on the database a connection string of the configuration names (by default
    /// "Welrero.CommunicationCentre.Settings.Database"), through the ADO.NET provider its
    /// providerName names. Each call opens and closes its own connection.
    /// </summary>
    public static class SqlHelper
    {
        public const string DefaultConnectionStringName = "Welrero.CommunicationCentre.Settings.Database";

        /// <summary>
        /// Runs the SQL without parameters; returns the rows of its first result (none for a statement
        /// that returns no rows).
        /// </summary>
        public static DataTable ExecuteSqlCommand(string sql, string connectionStringName = DefaultConnectionStringName)
        {
            return ExecuteSqlStatement(sql, null, connectionStringName);
        }

        /// <summary>
        /// Runs the SQL with the given parameters, named with or without a leading "@" (a null value is
        /// sent as NULL); returns the rows of its first result.
        /// </summary>
        public static DataTable ExecuteSqlStatement(string sql, Dictionary<string, object> parameters, string connectionStringName = DefaultConnectionStringName)
        {
            DbProviderFactory factory = GetFactory(connectionStringName, out string connectionString);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (DbCommand command = CreateCommand(connection, sql, parameters))
                using (DbDataAdapter adapter = factory.CreateDataAdapter())
                {
                    var table = new DataTable();
                    adapter.SelectCommand = command;
                    adapter.Fill(table);
                    return table;
                }
            }
        }

        /// <summary>
        /// Runs the SQL and returns each row as column name → value text (null for NULL).
        /// </summary>
        public static List<Dictionary<string, string>> GetSqlResultList(string sql, Dictionary<string, object> parameters)
        {
            DataTable table = ExecuteSqlStatement(sql, parameters);
            return table.Rows.Cast<DataRow>()
                .Select(row => table.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row.IsNull(column) ? null : row[column].ToString()))
                .ToList();
        }

        /// <summary>
        /// The names of the columns the SQL returns, read without fetching its rows.
        /// </summary>
        public static string[] GetColumnNamesFromSqlCommand(string sql)
        {
            DbProviderFactory factory = GetFactory(DefaultConnectionStringName, out string connectionString);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (DbCommand command = CreateCommand(connection, sql, null))
                using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                }
            }
        }

        /// <summary>
        /// Keeps only the letters, digits, underscores, dots and square brackets of a database object
        /// name, so that it can be written into SQL.
        /// </summary>
        public static string PreventInjection(string name)
        {
            return Regex.Replace(name ?? "", @"[^\w\.\[\]]", "");
        }

        /// <summary>
        /// The DbType of parameters and columns of the given SQL Server type.
        /// </summary>
        public static DbType GetDbTypeForSqlDbType(this SqlDbType sqlDbType)
        {
            return new SqlParameter { SqlDbType = sqlDbType }.DbType;
        }

        private static DbProviderFactory GetFactory(string connectionStringName, out string connectionString)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("The configuration has no connection string named " + connectionStringName + ".");
            }
            connectionString = settings.ConnectionString;
            return DbProviderFactories.GetFactory(string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName);
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, Dictionary<string, object> parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    DbParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = parameter.Key.StartsWith("@") ? parameter.Key : "@" + parameter.Key;
                    dbParameter.Value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(dbParameter);
                }
            }
            return command;
        }
    }
}
