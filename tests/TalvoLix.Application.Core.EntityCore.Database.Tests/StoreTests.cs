/*
 * Tests of three ways stored data is read back: the mutation-log facade filtered by customer,
 * type, name and date range; DBSettingsProvider reading and writing typed application settings;
 * and WelreroPartFacade paging a widget's view SQL or reporting why it cannot. Every test first
 * saves its own rows through Database.Save, under names built with Database.Unique, and then
 * asserts only on rows found through those names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Facade.SPFx;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// Reading the mutation log, the settings store and the paged results of a widget.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Database.Start runs before each one.
        /// </summary>
        public StoreTests()
        {
            Database.Start();
        }

        /// <summary>
        /// DisplayName joins the type and the month number, so for a type T and 5 March 2024 it is
        /// T + "3". Each call gets a fresh Id and BusinessObjectId.
        /// </summary>
        private static LogMutation Mutation(string customer, string type, DateTime timeStamp)
        {
            return new LogMutation { Id = Guid.NewGuid(), Customer = customer, Type = type, DisplayName = type + timeStamp.Month, TimeStamp = timeStamp, BusinessObjectId = Guid.NewGuid(), Operation = "Update" };
        }

        [Fact]
        public async Task ReadsTheMutationLogByCustomerTypeAndDateRange()
        {
            string customer = Database.Unique("Vereniging"), type = Database.Unique("Person");
            LogMutation early = await Database.Save(Mutation(customer, type, new DateTime(2024, 1, 5)));
            LogMutation middle = await Database.Save(Mutation(customer, type, new DateTime(2024, 2, 5)));
            LogMutation late = await Database.Save(Mutation(customer, type, new DateTime(2024, 3, 5)));
            var facade = new LogMutationFacade<LogMutationDTO, LogMutation>();

            // Page 1 of size 2 with no date bounds is expected to hold late and then middle,
            // newest first, which leaves early for a later page.
            Assert.Equal(new[] { late.Id, middle.Id }, facade.GetByCustomerNamePagedWithDateRange(customer, 1, 2, null, null).Select(m => m.Id));
            // With only an end date of 10 February, the March entry drops out, and early and
            // middle are expected in that order.
            Assert.Equal(new[] { early.Id, middle.Id }, facade.GetByCustomerNamePagedWithDateRange(customer, 1, 10, null, new DateTime(2024, 2, 10)).Select(m => m.Id));
            // Both bounds lie in February, so only middle, dated 5 February, falls inside the
            // range.
            Assert.Equal(new[] { middle.Id }, facade.GetByTypePagedWithDateRange(type, 1, 10, new DateTime(2024, 2, 1), new DateTime(2024, 2, 28)).Select(m => m.Id));
            // Assert.Single expects exactly one entry whose DisplayName is the type plus "3".
            Assert.Equal(late.Id, Assert.Single(facade.GetByName(late.DisplayName)).Id);
        }

        /// <summary>
        /// Every property is declared with string serialization and, unless given one, an empty
        /// default value.
        /// </summary>
        private static SettingsProperty Property(string name, Type type, string defaultValue = "")
        {
            return new SettingsProperty(name) { PropertyType = type, DefaultValue = defaultValue, SerializeAs = SettingsSerializeAs.String };
        }

        [Fact]
        public async Task ReadsSettingsOfEachStoredTypeAndWritesChangedAndNewOnes()
        {
            string prefix = Database.Unique("Test");
            // The Type column holds the type's full name as text. "a;#b" is the stored form of a
            // two-item list, split at ";#" as the Lijst assertion shows.
            foreach (var (name, type, value) in new[] { ("Tekst", "System.String", "Delft"), ("Aan", "System.Boolean", "True"), ("Sleutel", "System.Guid", "0f8fad5b-d9cb-469f-a165-70867728950e"), ("Lijst", "System.String[]", "a;#b") })
            {
                await Database.Save(new ApplicationSetting { Id = Guid.NewGuid(), Name = prefix + name, Type = type, Value = value });
            }
            var properties = new SettingsPropertyCollection();
            // The first four properties match stored rows. "Ontbreekt" has no row and defaults to
            // "7" as an int, and "Nieuw" has no row and no default.
            foreach (SettingsProperty property in new[] { Property(prefix + "Tekst", typeof(string)), Property(prefix + "Aan", typeof(bool)), Property(prefix + "Sleutel", typeof(Guid)), Property(prefix + "Lijst", typeof(StringCollection)), Property(prefix + "Ontbreekt", typeof(int), "7"), Property(prefix + "Nieuw", typeof(string)) })
            {
                properties.Add(property);
            }

            SettingsPropertyValueCollection values = new DBSettingsProvider().GetPropertyValues(new SettingsContext(), properties);

            Assert.Equal("Delft", values[prefix + "Tekst"].PropertyValue);
            // The text "True" stored as System.Boolean is expected back as a boxed bool, not as a
            // string.
            Assert.Equal(true, values[prefix + "Aan"].PropertyValue);
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), values[prefix + "Sleutel"].PropertyValue);
            // A row stored as System.String[] fills a StringCollection property, and "a;#b"
            // becomes the items a and b.
            Assert.Equal(new[] { "a", "b" }, ((StringCollection)values[prefix + "Lijst"].PropertyValue).Cast<string>());
            // With no stored row, the default text "7" is converted to the declared int type.
            Assert.Equal(7, values[prefix + "Ontbreekt"].PropertyValue);

            // Changes one stored setting, one that only had a default and one with no row at all.
            // The reread through a fresh provider expects all three to be written.
            values[prefix + "Tekst"].PropertyValue = "Leiden";
            values[prefix + "Ontbreekt"].PropertyValue = 8;
            values[prefix + "Nieuw"].PropertyValue = "Haarlem";
            new DBSettingsProvider().SetPropertyValues(new SettingsContext(), values);
            SettingsPropertyValueCollection reread = new DBSettingsProvider().GetPropertyValues(new SettingsContext(), properties);
            Assert.Equal("Leiden", reread[prefix + "Tekst"].PropertyValue);
            Assert.Equal(8, reread[prefix + "Ontbreekt"].PropertyValue);
            Assert.Equal("Haarlem", reread[prefix + "Nieuw"].PropertyValue);
        }

        /// <summary>
        /// The widget sorts ascending unless a request overrides it. Either viewSql or sortColumn
        /// may be null to provoke the error results.
        /// </summary>
        private static async Task<Guid> SaveWidget(string viewSql, string sortColumn)
        {
            var definition = new WelreroPartDefinition { Id = Guid.NewGuid(), Name = Database.Unique("Widget"), ViewDefinitionSql = viewSql, SortColumnName = sortColumn, SortDirection = "ASC", Type = "Table" };
            await Database.Save(definition);
            return definition.Id;
        }

        [Fact]
        public async Task PagesTheResultsOfAWidgetView()
        {
            string prefix = Database.Unique("Rol");
            foreach (string name in new[] { "c", "a", "b" })
            {
                await Database.Save(new Role { Id = Guid.NewGuid(), Name = prefix + "-" + name });
            }
            // The view selects only the roles with this test's prefix and sorts them by Name, so
            // three rows are expected in the order a, b, c.
            Guid widget = await SaveWidget("select Id, Name from Role where Name like '" + prefix + "%'", "Name");

            // The assertions show PageIndex is zero-based: index 1 with size 2 skips a and b and
            // leaves only c.
            DataTableResultsDTO secondPage = await new WelreroPartFacade().GetPagedViewResults(new WelreroPartGetResultsDTO { WelreroPartDefinitionId = widget, PageIndex = 1, PageSize = 2 });
            // No PageIndex gives the first page. The request's "desc" overrides the definition's
            // ASC, so c and b come first.
            DataTableResultsDTO descending = await new WelreroPartFacade().GetPagedViewResults(new WelreroPartGetResultsDTO { WelreroPartDefinitionId = widget, PageSize = 2, SortDirection = "desc" });

            Assert.Equal(3, secondPage.recordsTotal);
            // recordsTotal counts all three matching rows, while recordsFiltered is 1, the number
            // of rows on this page.
            Assert.Equal(1, secondPage.recordsFiltered);
            Assert.Equal(prefix + "-c", Assert.Single(secondPage.data)["Name"]);
            Assert.Equal(new[] { prefix + "-c", prefix + "-b" }, descending.data.Select(row => row["Name"]));
        }

        [Fact]
        public async Task ReportsAWidgetWithoutViewSqlOrSortColumnAsItsResult()
        {
            Guid withoutSql = await SaveWidget(null, "Name");
            Guid withoutSort = await SaveWidget("select Id from Role", null);

            // The facade is expected to return a problem as a single data row holding
            // ExceptionMessage instead of throwing. A random Guid matches no definition.
            DataTableResultsDTO noSql = await new WelreroPartFacade().GetPagedViewResults(new WelreroPartGetResultsDTO { WelreroPartDefinitionId = withoutSql });
            DataTableResultsDTO noSort = await new WelreroPartFacade().GetPagedViewResults(new WelreroPartGetResultsDTO { WelreroPartDefinitionId = withoutSort });
            DataTableResultsDTO unknown = await new WelreroPartFacade().GetPagedViewResults(new WelreroPartGetResultsDTO { WelreroPartDefinitionId = Guid.NewGuid() });

            Assert.StartsWith("View definition SQL is missing", Assert.Single(noSql.data)["ExceptionMessage"]);
            Assert.StartsWith("Sort column name is missing", Assert.Single(noSort.data)["ExceptionMessage"]);
            Assert.StartsWith("No definition could be found", Assert.Single(unknown.data)["ExceptionMessage"]);
        }
    }
}
