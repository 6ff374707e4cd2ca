/*
 * Checks how a session picks and uses its persistence provider. The provider class is the one
 * configured for the providerName of the session's connection string. When no provider matches,
 * the error lists the configured ones. A second connection leaves the connection of an earlier
 * command intact.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// The persistence provider a session takes from the configuration (App.config): the provider
    /// listed in welrero.communicationcentre/persistence for the providerName of the connection string.
    /// </summary>
    public class ProviderTests
    {
        [Fact]
        public void ASessionTakesTheProviderConfiguredForItsConnectionString()
        {
            using (var session = TestSession.Create())
            {
                var provider = Assert.IsType<TestSqlPersistenceProvider>(session.PersistenceProvider);

                Assert.Equal(ConfigurationManager.ConnectionStrings["Welrero.CommunicationCentre.Settings.Database"].ConnectionString, provider.ConnectionString);
                // ProviderClasses is a DataTable whose primary key is the invariant provider name,
                // and Rows.Find looks that key up.
                DataRow row = PersistenceProviderFactory.ProviderClasses.Rows.Find("System.Data.SqlClient");
                Assert.Equal("TalvoLix.Foundation.Tests.TestSqlPersistenceProvider, TalvoLix.Foundation.Tests", row["AssemblyQualifiedName"]);
            }
        }

        [Fact]
        public void AConnectionStringForAnUnconfiguredProviderNamesTheConfiguredOnes()
        {
            using (var session = TestSession.Create())
            {
                // The OleDbDatabase connection string names System.Data.OleDb, which has no
                // configured provider, so GetProvider throws instead of returning one.
                var exception = Assert.Throws<ConfigurationErrorsException>(() => PersistenceProviderFactory.GetProvider(session, "OleDbDatabase"));

                Assert.Contains("invalid provider 'System.Data.OleDb'. Valid providers are 'System.Data.SqlClient'", exception.Message);
            }
        }

        [Fact]
        public void AConnectionOfACommandNotYetRunStaysUsable()
        {
            using (var session = TestSession.Create())
            {
                DbCommand command = session.PersistenceProvider.CreateConnection().CreateCommand();

                // A second connection is made before the first command runs, and the first
                // command's connection must still carry the provider's connection string.
                session.PersistenceProvider.CreateConnection();

                Assert.Equal(session.PersistenceProvider.ConnectionString, command.Connection.ConnectionString);
            }
        }
    }
}
