// Stand-in for the product's document-management web service: the two operations the back end
// (part 001) calls as SOAP. CreatePartyDossier does the server's work where the back end reads it:
// the party's relation dossier becomes a row of the back end's database (Store.Database), under
// the web of its administration's DefaultRelationDossierWebUrl. AddFileToDocumentLibrary keeps
// the file in the Store.
using System;
using System.Data.Common;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;

namespace WebServicesStandIn
{
    /// <summary>
    /// CreatePartyDossier opens a connection through the provider named in Store.Database and reads
    /// the administration's web url. It then inserts a Relation dossier whose library url is that
    /// url's path without its trailing slash, then "/" and the party id as 32 hex digits. The
    /// Dossier it returns sets only the party id. AddFileToDocumentLibrary decodes the file
    /// contents from Base64.
    /// </summary>
    [ServiceContract(Name = "IDocumentManagementService")]
    internal interface IDocumentManagementService
    {
        [OperationContract]
        Dossier CreatePartyDossier(Guid partyId, Guid administrationId);

        [OperationContract]
        void AddFileToDocumentLibrary(string uploadPath, string fileName, string fileContents);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class DocumentManagementService : IDocumentManagementService
    {
        private readonly Store store;

        internal DocumentManagementService(Store store)
        {
            this.store = store;
        }

        public Dossier CreatePartyDossier(Guid partyId, Guid administrationId)
        {
            DbProviderFactory factory = DbProviderFactories.GetFactory(store.Database.ProviderName);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = store.Database.ConnectionString;
                connection.Open();
                DbCommand read = Command(connection, "select DefaultRelationDossierWebUrl from Administration where Id = @administrationId", "administrationId", administrationId);
                string web = new Uri((string)read.ExecuteScalar()).AbsolutePath.TrimEnd('/');

                DbCommand insert = Command(connection, "insert into Dossier (Id, Name, AssociatedParty, DocumentLibraryUrl, AdministrationId, Type, CreatedOn, LastModifiedOn, DocumentLibraryId, HasErrors) "
                    + "values (@id, @name, @partyId, @url, @administrationId, 'Relation', @now, @now, @libraryId, @hasErrors)",
                    "id", Guid.NewGuid(), "name", partyId.ToString(), "partyId", partyId, "url", web + "/" + partyId.ToString("N"),
                    "administrationId", administrationId, "now", DateTime.Now, "libraryId", Guid.NewGuid(), "hasErrors", false);
                insert.ExecuteNonQuery();
            }
            return new Dossier { AssociatedPartyId = partyId };
        }

        public void AddFileToDocumentLibrary(string uploadPath, string fileName, string fileContents)
        {
            store.AddFile(uploadPath, fileName, Convert.FromBase64String(fileContents));
        }

        /// <param name="parameters">Pairs of name and value.</param>
        private static DbCommand Command(DbConnection connection, string sql, params object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@" + parameters[i];
                parameter.Value = parameters[i + 1];
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
