/*
 * Runs the SqlHelper and SQLFunctionHelper queries against a small Lid table in the test database,
 * covering named parameters, null values, column names and ordered results. The constructor
 * empties and refills the table before every test, so each test sees the same two rows, with ids
 * new to that instance.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    /// <summary>
    /// The SQL helpers on the connection that App.config names (the tests' SQLite file).
    /// </summary>
    public class SqlHelperTests
    {
        /// <summary>
        /// New ids per test instance; the constructor inserts rows with them, so the assertions
        /// compare against this instance's rows.
        /// </summary>
        private readonly Guid jansen = Guid.NewGuid();
        private readonly Guid bakker = Guid.NewGuid();

        public SqlHelperTests()
        {
            TestDatabase.EnsurePrepared();
            SqlHelper.ExecuteSqlCommand("create table if not exists Lid (Id text, Naam text, Plaats text)");
            // Removes the rows of earlier tests, since the table remains once created.
            SqlHelper.ExecuteSqlCommand("delete from Lid");
            // Parameter names are given with and without the @ prefix across these two inserts, so
            // the tests depend on both forms binding.
            SqlHelper.ExecuteSqlStatement("insert into Lid (Id, Naam, Plaats) values (@id, @naam, @plaats)",
                new Dictionary<string, object> { { "@id", jansen.ToString() }, { "naam", "Jansen" }, { "plaats", null } });
            SqlHelper.ExecuteSqlStatement("insert into Lid (Id, Naam, Plaats) values (@id, @naam, @plaats)",
                new Dictionary<string, object> { { "id", bakker.ToString() }, { "naam", "Bakker" }, { "plaats", "Delft" } });
        }

        [Fact]
        public void RunsSqlWithNamedParametersAndReadsTheRowsAsText()
        {
            List<Dictionary<string, string>> rows = SqlHelper.GetSqlResultList("select Naam, Plaats from Lid where Id = @id", new Dictionary<string, object> { { "id", jansen.ToString() } });

            Dictionary<string, string> row = Assert.Single(rows);
            Assert.Equal("Jansen", row["Naam"]);
            // A database null comes back as a null string, not as empty text.
            Assert.Null(row["Plaats"]);
            // select * gives the columns in their table order.
            Assert.Equal(new[] { "Id", "Naam", "Plaats" }, SqlHelper.GetColumnNamesFromSqlCommand("select * from Lid"));
        }

        [Fact]
        public void ReadsASelectionAsAListOfIdsOrAsOneValue()
        {
            var helper = new SQLFunctionHelper();

            // true reads each row's single column as a Guid list; ordering by name puts the second
            // inserted row first.
            Assert.Equal(new List<Guid> { bakker, jansen }, helper.ExecuteSQLQuery("select Id from Lid order by Naam", null, true));
            // false returns a single value, and the string argument binds to @param.
            Assert.Equal("Delft", helper.ExecuteSQLQuery("select Plaats from Lid where Id = @param", bakker.ToString(), false));
            // A query without a matching row gives null.
            Assert.Null(helper.ExecuteSQLQuery("select Plaats from Lid where Naam = 'Smit'", null, false));
        }
    }
}
