using System.Data;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql.Schema;

namespace FoundationExample
{
    /// <summary>
    /// The SQL Server provider over a given database schema: the table Contact (Id, Name, Email)
    /// instead of the schema SqlPersistenceProvider reads from the database. The configuration
    /// names this provider for System.Data.SqlClient.
    /// </summary>
    public class ExampleSqlPersistenceProvider : SqlPersistenceProvider
    {
        private static readonly RelationalSchema Schema = CreateSchema();

        public ExampleSqlPersistenceProvider(Session session)
            : base(session)
        {
        }

        public override RelationalSchema RelationalSchema
        {
            get { return Schema; }
        }

        private static RelationalSchema CreateSchema()
        {
            var contact = new Table("Contact");
            var id = new SqlColumn(contact, "Id", SqlDbType.UniqueIdentifier, false);
            contact.Columns.Add(id);
            contact.Columns.Add(new SqlColumn(contact, "Name", SqlDbType.NVarChar, false));
            contact.Columns.Add(new SqlColumn(contact, "Email", SqlDbType.NVarChar, true));
            contact.PrimaryKey = id;

            var schema = new RelationalSchema();
            schema.Tables.Add(contact);
            return schema;
        }
    }
}
