/*
 * Prepares the shared test database once per run. It deletes the SQLite file the default
 * connection string names and recreates it with an ApplicationSetting table holding the settings
 * the mappings and passwords read. It then resets and reinitialises AutoMapper. Test classes call
 * EnsurePrepared from their constructors, and the settings rows must exist before the first read,
 * because they are read once and kept.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    /// <summary>
    /// Lays the settings database of App.config once per test run (the part's settings are read from
    /// its ApplicationSetting table once and kept) and starts AutoMapper as the host does.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// Lazy in its default thread-safe mode runs Prepare at most once, even when test classes
        /// start in parallel. If Prepare throws, the exception is cached and rethrown on every
        /// later call.
        /// </summary>
        private static readonly Lazy<bool> prepared = new Lazy<bool>(Prepare);

        public static void EnsurePrepared()
        {
            // Reading Value is all it takes to force the preparation.
            _ = prepared.Value;
        }

        private static bool Prepare()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[SqlHelper.DefaultConnectionStringName];
            // The connection string must hold a Data Source key, or the builder's indexer throws.
            // Deleting a file that does not exist is no error, so a first run works too.
            File.Delete(new DbConnectionStringBuilder { ConnectionString = settings.ConnectionString }["Data Source"].ToString());
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                // Each value is stored as text, with its .NET type name beside it in Type.
                Execute(connection, "create table ApplicationSetting (Name text, Type text, Value text)");
                Execute(connection, "insert into ApplicationSetting values ('MembershipCryptographer', 'System.String', 'SHA1Managed')");
                Execute(connection, "insert into ApplicationSetting values ('AddressEditor_DefaultCountry', 'System.String', 'Nederland')");
                // Unlike the default of the setting: the association stores the default country too.
                Execute(connection, "insert into ApplicationSetting values ('StoreDefaultCountry', 'System.Boolean', 'True')");
                Execute(connection, "insert into ApplicationSetting values ('MutationLoggingEnabled', 'System.Boolean', 'False')");
            }
            // Reset drops any earlier static configuration, so Initialize can build the maps anew
            // once the settings exist.
            Mapper.Reset();
            AutoMapperConfig.Initialize();
            return true;
        }

        /// <summary>
        /// Runs one statement with no result on an open connection; the command is disposed, the
        /// connection is left to the caller.
        /// </summary>
        public static void Execute(DbConnection connection, string sql)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
