namespace Welrero.CommunicationCentre.Foundation.Persistence.Common
{
    using System;
    using System.Globalization;
    using System.Configuration;
    using System.Data;
    using System.Reflection;
    using System.Text;

    using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
    using Welrero.CommunicationCentre.Foundation.Configuration;
    
    /// <summary>
    /// Create the appropriate persistence mechanism based on information in the application's configuration file.
    /// </summary>
    /// <remarks>
    /// The provider name of the requested connection string (or of the default connection string when no
    /// name is given) is matched to the providers listed in the persistence configuration section.  The
    /// matching provider's type determines what implementation of <c>PersistenceProvider</c> is created.
    /// </remarks>
    public sealed class PersistenceProviderFactory
    {
        private PersistenceProviderFactory()
        {
        }

        /// <summary>
        /// The section name that contains available providers.
        /// </summary>
        internal const string sectionName = "welrero.communicationcentre/persistence";
        
        /// <summary>
        /// The collection name that contains the list of available providers.
        /// </summary>
        internal const string providerGroup = "providers";

        /// <summary>
        /// Create a new instance of a <c>PersistenceProvider</c> available from the providers
        /// configured in the <c>PersistenceSection</c> configuration section.
        ///</summary>
        ///<param name="session">The session object associated with this implementation of a <c>PersistenceProvider</c>.</param>
        ///<param name="connectionStringName">The key name to the appropriate integration layer (e.g. database engine) connection string.</param>
        ///<returns>
        ///Returns a <c>PersistenceProvider</c> specified by the configuration settings and the integration layer
        ///connectionStringName passed as parameters to the factory method.
        ///</returns>
        public static PersistenceProvider GetProvider(Session session, string connectionStringName)
        {
            #region parameter validations

            string defaultConnectionStringKey = ConfigurationManager.ConnectionStrings[SqlHelper.DefaultConnectionStringName]?.ConnectionString;

            if (String.IsNullOrEmpty(connectionStringName))
            {
                if (String.IsNullOrEmpty(defaultConnectionStringKey))
                {
                    throw new ConfigurationErrorsException(Resources.CSF_MissingDatabaseConnectionString);
                }

                connectionStringName = "Welrero.CommunicationCentre.Settings.Database";
            }

            // This is the data source string from the application's .config file
            ConnectionStringSettings connStringSetting = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (connStringSetting == null)
            {
                throw new ConfigurationErrorsException(
                    String.Format(CultureInfo.CurrentUICulture,
                                  "The connection string '{0}' is not defined in the configuration manifest.",
                                  connectionStringName));
            }

            #endregion

            // Get the list of configured connections
            DataTable connectionTable = ProviderClasses;

            if (connectionTable.Rows.Count == 0)
            {
                throw new ConfigurationErrorsException(
                    String.Format(CultureInfo.CurrentUICulture,
                                  "There are no PersistenceProviders defined in the '{0}' section of the configuration manifest",
                                  sectionName
                        )
                    );
            }

            // Get the list of configured connections and see if the connectin provider exists as an available provider.
            if (!connectionTable.Rows.Contains(connStringSetting.ProviderName))
            {
                StringBuilder exceptionMessage = new StringBuilder();
                foreach (DataRow row in connectionTable.Rows)
                {
                    exceptionMessage.AppendFormat(", '{0}'", row["ProviderName"]);
                }

                throw new ConfigurationErrorsException(
                    String.Format(CultureInfo.CurrentUICulture,
                                  "The connection string '{0}' contains invalid provider '{1}'. Valid providers are {2}.",
                                  connectionStringName, connStringSetting.ProviderName,
                                  exceptionMessage.Remove(0, 2)
                        )
                    );
            }

            // It is cheeky, but we'll use brute force to dynamically create an instantiation of the persistence mechanism class.
            DataRow providerInfo = connectionTable.Rows.Find(connStringSetting.ProviderName);
            Type persistenceProviderType = Type.GetType((string)providerInfo["AssemblyQualifiedName"], false, true);
            if (persistenceProviderType == null)
            {
                throw new ConfigurationErrorsException(
                    String.Format(CultureInfo.CurrentUICulture, "Cannot find type '{0}'", providerInfo["AssemblyQualifiedName"]));
            }
            else if (!typeof(PersistenceProvider).IsAssignableFrom(persistenceProviderType))
            {
                throw new ConfigurationErrorsException(
                    String.Format(CultureInfo.CurrentUICulture,
                                  "'{0}' is not a valid persistence provider type: it is not derived from '{1}'",
                                  persistenceProviderType.AssemblyQualifiedName,
                                  typeof (PersistenceProvider).AssemblyQualifiedName));
            }

            try
            {
                // Create a new instance of the provider (driver) and pass a connection string
                PersistenceProvider provider = Activator.CreateInstance(persistenceProviderType,
                                                                        new object[] {session}
                                                       ) as PersistenceProvider;
                if (provider != null)
                {
                    provider.ConnectionString = connStringSetting.ConnectionString;
                    
                    return provider;
                }
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a description of the <c>PersistenceProvider</c> classes available from the configuration.
        /// </summary>
        public static DataTable ProviderClasses
        {
            get
            {
                if (_providerClasses == null)
                {
                    DataTable providerClasses = CreateProviderDataTable();

                    _config = ConfigurationManager.GetSection(sectionName) as PersistenceSection;

                    if (_config != null && _config.PersistenceProviders != null)
                    {
                        // Get the Persistence Manager specification from the configuration.
                        foreach (PersistenceProviderSettings settings in _config.PersistenceProviders.PersistenceProviders)
                        {
                            DataRow newRow = providerClasses.NewRow();
                            newRow["ProviderName"] = settings.ProviderName;
                            newRow["Description"] = settings.Description;
                            newRow["AssemblyQualifiedName"] = settings.Type;

                            providerClasses.Rows.Add(newRow);
                        }
                    }

                    _providerClasses = providerClasses;
                }

                return _providerClasses.Copy();
            }
        }

        private static DataTable CreateProviderDataTable()
        {
            var dataColumn1 = new DataColumn("ProviderName", typeof (string));
            dataColumn1.ReadOnly = true;

            var dataColumn2 = new DataColumn("Description", typeof (string));
            dataColumn2.ReadOnly = true;

            var dataColumn3 = new DataColumn("AssemblyQualifiedName", typeof (string));
            dataColumn3.ReadOnly = true;

            var dataTable = new DataTable(providerGroup);
            dataTable.Locale = CultureInfo.InvariantCulture;
            dataTable.Columns.AddRange(new DataColumn[3] {dataColumn1, dataColumn2, dataColumn3});
            dataTable.PrimaryKey = new DataColumn[1] {dataColumn1};

            return dataTable;
        }

        private static PersistenceSection _config;
        private static DataTable _providerClasses;
    }
}
