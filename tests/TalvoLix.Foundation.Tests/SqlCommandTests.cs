/*
 * Checks the command text and parameters that the session's persistence provider builds for
 * inserts, updates, deletes, fetches and counts of a Person and its Organization. The constructor
 * creates one organization and one person that refers to it, both new in the session. Each test
 * then changes states or values before asking for a command. Text is compared after the Lines
 * helper turns CRLF into LF and trims it, so the expected strings use only \n and \t. In write
 * commands, parameter names join the member path with double underscores; in fetches, they use
 * single underscores and table aliases.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Query;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// The T-SQL and parameters SqlPersistenceProvider writes for the mapped Person and Organization
    /// over the tests' schema (no database is opened).
    /// </summary>
    public class SqlCommandTests : IDisposable
    {
        private readonly Session _session = TestSession.Create();
        private readonly Organization _organization;
        private readonly Person _person;

        public SqlCommandTests()
        {
            _organization = _session.Create<Organization>();
            _organization.Name = "Welrero";
            _person = _session.Create<Person>();
            _person.Name = "Jan";
            _person.Email = "jan@example.com";
            _person.Organization = _organization;
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// Every command comes from the provider that the session took from the configuration.
        /// </summary>
        private PersistenceProvider Provider
        {
            get { return _session.PersistenceProvider; }
        }

        private static string Lines(DbCommand command)
        {
            return command.CommandText.Replace("\r\n", "\n").Trim();
        }

        /// <summary>
        /// Looks a parameter up by its full name, @ included, as the command stores it.
        /// </summary>
        private static object Value(DbCommand command, string name)
        {
            return command.Parameters[name].Value;
        }

        [Fact]
        public void InsertsTheMappedColumnsAndTheForeignKeyOfASavedReference()
        {
            // Marking the organization Unchanged makes it count as saved, which the insert needs
            // before it can write the foreign key.
            _organization.State = BusinessObjectState.Unchanged;

            DbCommand command = Provider.CreateInsertCommand(typeof(Person), _person);

            Assert.Equal("insert into\n\t[Person]\n\t(\n\t\t[Id],\n\t\t[Name],\n\t\t[Email],\n\t\t[BirthDate],\n\t\t[OrganizationId],\n\t\t[Notes]\n\t)\nvalues\n(\n"
                + "\t@Person__Id,\n\t@Person__Name,\n\t@Person__Email,\n\t@Person__BirthDate,\n\t@Person__Organization__Id,\n\t@Person__Notes\n)", Lines(command));
            Assert.Equal(_person.Id, Value(command, "@Person__Id"));
            Assert.Equal("Jan", Value(command, "@Person__Name"));
            Assert.Equal(_organization.Id, Value(command, "@Person__Organization__Id"));
            // The foreign key is sent as a UniqueIdentifier; the cast shows that the provider
            // builds SqlClient parameters.
            Assert.Equal(SqlDbType.UniqueIdentifier, ((System.Data.SqlClient.SqlParameter)command.Parameters["@Person__Organization__Id"]).SqlDbType);
        }

        [Fact]
        public void RefusesToInsertAnObjectWhoseReferenceIsNotSavedYet()
        {
            // The organization is still Inserted from the constructor, so the person depends on an
            // unsaved object and the insert is refused.
            var exception = Assert.Throws<ArgumentException>(() => Provider.CreateInsertCommand(typeof(Person), _person));

            Assert.StartsWith(_person.Id + " depends on business objects that are not saved yet.", exception.Message);
        }

        [Fact]
        public void RefusesNullForAColumnThatDoesNotAllowIt()
        {
            _organization.State = BusinessObjectState.Unchanged;
            _person.Name = null;

            var exception = Assert.Throws<PersistenceException>(() => Provider.CreateInsertCommand(typeof(Person), _person));

            // The message names the parameter with a dot, while the command itself uses the
            // double-underscore form.
            Assert.Equal("The parameter @Person.Name is null, but its column does not allow null values.", exception.Message);
        }

        [Fact]
        public void UpdatesAllMappedColumnsByTheKey()
        {
            // A null BirthDate must reach the parameter as DBNull.Value, because ADO.NET
            // parameters do not take a C# null.
            _person.BirthDate = null;

            DbCommand command = Provider.CreateUpdateCommand(typeof(Person), _person);

            // The key column is also set, to its own value, along with the other columns.
            Assert.Equal("update\n    [Person]\nset\n\t[Person].[Id] = @Person__Id,\n\t[Person].[Name] = @Person__Name,\n\t[Person].[Email] = @Person__Email,\n"
                + "\t[Person].[BirthDate] = @Person__BirthDate,\n\t[Person].[OrganizationId] = @Person__Organization__Id,\n\t[Person].[Notes] = @Person__Notes\n"
                + "where\n\t[Person].[Id] = @Person__Id", Lines(command));
            Assert.Equal(DBNull.Value, Value(command, "@Person__BirthDate"));
            Assert.Equal("jan@example.com", Value(command, "@Person__Email"));
        }

        [Fact]
        public void DeletesByTheKey()
        {
            DbCommand command = Provider.CreateDeleteCommand(typeof(Person), _person);

            Assert.Equal("delete from\n    [Person]\nwhere\n\t[Person].[Id] = @Person__Id", Lines(command));
            Assert.Equal(_person.Id, Value(command, "@Person__Id"));
            // Only the key is sent; no other member takes part in a delete.
            Assert.Equal(1, command.Parameters.Count);
        }

        [Fact]
        public void FetchesWhatAQueryAsksJoiningTheReferencesItNames()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                // Because the filter names the Organization's Name, the fetch joins the
                // Organization table under the alias Person_Organization_this.
                Expression query = builder["Name"].Like("J%").And(builder["Organization"]["Name"].Is("Welrero")).OrderBy(builder["Name"], OrderDirection.Descending);

                DbCommand command = Provider.CreateFetchAllCommand(query);

                string sql = Lines(command);
                Assert.StartsWith("select\n\t[Person].[Id] as Person_Id,\n\t[Person].[Name] as Person_Name,", sql);
                Assert.Contains("from\n    [Person] [Person]\nleft join [Organization] [Person_Organization_this] on [Person_Organization_this].[Id] = [Person].[OrganizationId]\n", sql);
                // The like comparison carries a case- and accent-insensitive collation; the plain
                // equality on the joined name does not.
                Assert.Contains("where\n(\n\t[Person].[Name] like @Person_Name  COLLATE Latin1_General_CI_AI\nand\t[Person_Organization_this].[Name] = @Person_Organization_this_Name\n)", sql);
                // The sort refers to the name through the alias Person_Name0.
                Assert.EndsWith("order by\n\tPerson_Name0 desc", sql);
                Assert.Equal("J%", Value(command, "@Person_Name"));
                Assert.Equal("Welrero", Value(command, "@Person_Organization_this_Name"));
            }
        }

        [Fact]
        public void FetchesOutsideARangeOnlyAmongWhatTheOtherFiltersSelect()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                Expression query = builder["Name"].Is("Jan").And(builder["BirthDate"].NotBetween(new DateTime(1980, 1, 1), new DateTime(1990, 1, 1)));

                DbCommand command = Provider.CreateFetchAllCommand(query);

                // NotBetween becomes two strict comparisons joined by or. The parentheses keep
                // that or inside the and, so the range test applies only to rows the name filter
                // keeps.
                Assert.EndsWith("where\n(\n\t[Person].[Name] = @Person_Name\nand\n\t([Person].[BirthDate] < @Person_BirthDate_LowerBound\nor\t[Person].[BirthDate] > @Person_BirthDate_UpperBound)\n)", Lines(command));
            }
        }

        [Fact]
        public void FetchesAnEmptyColumnForANullInTheListOnlyAmongWhatTheOtherFiltersSelect()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                Expression query = builder["Name"].Is("Jan").And(builder["Email"].In(new[] { "jan@example.com", null }));

                DbCommand command = Provider.CreateFetchAllCommand(query);

                // In SQL, in never matches null, so the null becomes a separate is null test,
                // again in parentheses. Only the non-null value gets a parameter.
                Assert.EndsWith("where\n(\n\t[Person].[Name] = @Person_Name\nand\n\t([Person].[Email] in (@Person_Email_Value0)\nor\t[Person].[Email] is null)\n)", Lines(command));
            }
        }

        [Fact]
        public void FetchesEitherValueOfOneColumnUnderItsOwnParameter()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                DbCommand command = Provider.CreateFetchAllCommand(builder["Name"].Is("Jan").Or(builder["Name"].Is("Piet")));

                // The second condition on the same column gets the suffix _1, so the two values do
                // not share one parameter.
                Assert.EndsWith("where\n(\n\t[Person].[Name] = @Person_Name\nor\t[Person].[Name] = @Person_Name_1\n)", Lines(command));
                Assert.Equal("Piet", Value(command, "@Person_Name_1"));
            }
        }

        [Fact]
        public void FetchesAtMostTheGivenNumber()
        {
            // The second argument, 10, becomes the top clause.
            DbCommand command = Provider.CreateFetchAllCommand(typeof(Organization), 10);

            Assert.StartsWith("select top 10", Lines(command));
            Assert.Contains("[Organization].[Name] as Organization_Name", Lines(command));
        }

        [Fact]
        public void CountsTheKeysAQuerySelects()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                DbCommand command = Provider.CreateCountCommand(builder["Email"].IsNull());

                // The count command holds only a parenthesised subquery that selects the keys. An
                // is null test needs no parameter, hence a parameter count of 0.
                Assert.Equal("(\n\tselect\n\t\t[Person].[Id]\n\tfrom\n\t\t[Person]\n\t\twhere\n\t[Person].[Email] is null\n)", Lines(command));
                Assert.Equal(0, command.Parameters.Count);
            }
        }
    }
}
