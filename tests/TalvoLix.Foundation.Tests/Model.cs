/*
 * Declares the business objects, relational schema, provider and session factory that the
 * Foundation tests run on. Organization and Person are serialisable business objects whose setters
 * raise property change notices. The provider hands out one static schema of two tables joined by
 * a foreign key. TestSession reads the mapping over that schema and opens sessions whose provider
 * comes from configuration. The mapping tests rely on the schema being one shared instance.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql;
using Welrero.CommunicationCentre.Foundation.Persistence.Sql.Schema;

namespace TalvoLix.Foundation.Tests
{
    [Serializable]
    public class Organization : BusinessObject
    {
        private string _name;

        public Organization()
        {
        }

        /// <summary>
        /// Constructor the runtime serialiser calls; it passes the serialised data on to the base
        /// class.
        /// </summary>
        protected Organization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Name
        {
            get { return _name; }
            // Raises the notice only on a real change, so setting the same name twice notifies
            // once.
            set { if (_name != value) { _name = value; OnPropertyChanged("Name"); } }
        }

        /// <summary>
        /// When true, OnUpdating cancels each update of this organization.
        /// </summary>
        public bool RefusesUpdates;

        protected internal override void OnUpdating(CancelEventArgs args)
        {
            // Sets Cancel on every call, so false also clears a cancel set earlier.
            args.Cancel = RefusesUpdates;
        }
    }

    [Serializable]
    public class Person : BusinessObjectPrincipal
    {
        private string _name;
        private string _email;
        private DateTime? _birthDate;
        private Organization _organization;
        private XmlDocument _notes;

        public Person()
        {
        }

        protected Person(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; OnPropertyChanged("Name"); } }
        }

        public string Email
        {
            get { return _email; }
            set { if (_email != value) { _email = value; OnPropertyChanged("Email"); } }
        }

        public DateTime? BirthDate
        {
            get { return _birthDate; }
            // Nullable comparison: null to null counts as no change, and null to a date counts as
            // a change.
            set { if (_birthDate != value) { _birthDate = value; OnPropertyChanged("BirthDate"); } }
        }

        public Organization Organization
        {
            get { return _organization; }
            // Compares references, so another organization object with the same data still counts
            // as a change.
            set { if (_organization != value) { _organization = value; OnPropertyChanged("Organization"); } }
        }

        public XmlDocument Notes
        {
            get { return _notes; }
            // No equality check here, so every set raises the notice, even with the same document.
            set { _notes = value; OnPropertyChanged("Notes"); }
        }
    }

    /// <summary>
    /// The SQL Server provider over the tests' database schema: Organization (Id, Name) and Person
    /// (Id, Name, Email, BirthDate, OrganizationId → Organization.Id, Notes).
    /// </summary>
    public class TestSqlPersistenceProvider : SqlPersistenceProvider
    {
        /// <summary>
        /// Built once; every provider instance and every mapping read share this object, which lets
        /// the tests compare tables by reference.
        /// </summary>
        public static readonly RelationalSchema Schema = CreateSchema();

        public TestSqlPersistenceProvider(Session session)
            : base(session)
        {
        }

        public override RelationalSchema RelationalSchema
        {
            // Returns the shared schema for every session.
            get { return Schema; }
        }

        private static RelationalSchema CreateSchema()
        {
            var schema = new RelationalSchema();

            var organization = new Table("Organization");
            // The Id column object is kept, to serve as primary key and as the target of the
            // foreign key join.
            var organizationId = new SqlColumn(organization, "Id", SqlDbType.UniqueIdentifier, false);
            organization.Columns.Add(organizationId);
            organization.Columns.Add(new SqlColumn(organization, "Name", SqlDbType.NVarChar, false));
            organization.PrimaryKey = organizationId;
            schema.Tables.Add(organization);

            var person = new Table("Person");
            var personId = new SqlColumn(person, "Id", SqlDbType.UniqueIdentifier, false);
            person.Columns.Add(personId);
            person.Columns.Add(new SqlColumn(person, "Name", SqlDbType.NVarChar, false));
            person.Columns.Add(new SqlColumn(person, "Email", SqlDbType.NVarChar, true));
            person.Columns.Add(new SqlColumn(person, "BirthDate", SqlDbType.DateTime, true));
            // Child side of the join to Organization.Id made below.
            var personOrganization = new SqlColumn(person, "OrganizationId", SqlDbType.UniqueIdentifier, false);
            person.Columns.Add(personOrganization);
            person.Columns.Add(new SqlColumn(person, "Notes", SqlDbType.Xml, true));
            person.PrimaryKey = personId;
            schema.Tables.Add(person);

            // Person is the child table and Organization the parent; the join pairs
            // Person.OrganizationId with Organization.Id under the name the mapping tests expect.
            schema.Relationships.Add(new Relationship("FK_Person_Organization", person, organization, new ColumnJoin(personOrganization, organizationId)));
            return schema;
        }
    }

    /// <summary>
    /// Sessions over the tests' mapping (MappingSchema.xml).
    /// </summary>
    internal static class TestSession
    {
        public static string MappingPath
        {
            // Looked for in the test's base directory, so the mapping file has to be copied beside
            // the test binaries.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MappingSchema.xml"); }
        }

        public static MappingSchema ReadMapping()
        {
            // Each call reads a fresh MappingSchema, so compiling one in a test leaves the others
            // untouched.
            var mapping = new MappingSchema(TestSqlPersistenceProvider.Schema);
            mapping.Read(new XPathDocument(MappingPath));
            return mapping;
        }

        /// <summary>
        /// A session without a current user (the public constructor asks ASP.NET Membership for the
        /// user, and under Mono that swaps the application's configuration for System.Web.dll.config,
        /// the tests' settings copied). It takes its provider from the
        /// configuration and its mapping from MappingSchema.xml beside the tests, the file
        /// StaticResources.MappingSchemaPath names.
        /// </summary>
        public static Session Create()
        {
            return new Session(false);
        }
    }
}
