/*
 * Reads the tests' mapping XML over the provider's relational schema, compiles it, and checks the
 * person entity, its column maps and its one relationship map. It also checks each refusal: a
 * table, column or member that does not exist, a member defined twice, an entity without key, and
 * keys for a type outside the mapping. The table, column and member errors come from reading, and
 * the missing key only from Compile.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// The mapping of business objects on the database schema: read from mapping XML over the
    /// provider's relational schema and compiled.
    /// </summary>
    public class MappingTests
    {
        [Fact]
        public void ReadsTheMappingOverTheSchemaAndCompilesIt()
        {
            MappingSchema mapping = TestSession.ReadMapping();

            // Compile must pass for the full mapping; an entity without key would be refused at
            // this step.
            mapping.EntitySchema.Compile();

            Entity person = mapping.EntitySchema.FindEntity(typeof(Person));
            Assert.Equal("Id", person.KeyMember.Name);
            Map map = mapping.FindMap(person);
            // Assert.Same: the map holds the very table object of the provider's static schema,
            // not a copy found by name.
            Assert.Same(TestSqlPersistenceProvider.Schema.FindTable("Person"), map.Table);
            // OrganizationId is not among the column maps; that foreign key is mapped through the
            // relationship checked below.
            Assert.Equal(new[] { "Id", "Name", "Email", "BirthDate", "Notes" }, map.ColumnMaps.Select(c => c.Column.Name));
            // Single: the mapping holds exactly one relationship map.
            RelationshipMap relationshipMap = mapping.RelationshipMappings.Single();
            Assert.Equal("FK_Person_Organization", relationshipMap.Relationship.Name);
            Assert.Same(person.FindMember("Organization"), relationshipMap.EntityRelationship.ParentMember);
            Assert.True(person.FindMember("Organization").IsRelational);
        }

        [Theory]
        [InlineData("<Map Name='Person' Table='People' Entity='Person' />", "", "the table 'People' of map 'Person' is not in the database schema")]
        [InlineData("<Map Name='Person' Table='Person' Entity='Person'><ColumnMap Column='Phone' Member='Name' /></Map>", "", "the column 'Phone' of map 'Person' is not in table 'Person'")]
        [InlineData("", "<Member Name='Phone' />", "'Phone' is not a member of TalvoLix.Foundation.Tests.Person")]
        [InlineData("", "<Member Name='Name' /><Member Name='Name' />", "the member 'Name' of TalvoLix.Foundation.Tests.Person is defined more than once")]
        public void RefusesAMappingThatDoesNotFitTheTypesOrTheSchema(string map, string members, string message)
        {
            // Each row builds a Person entity with Id as key plus the row's members, and the row's
            // Mappings section. The expected text only has to be contained in the message.
            string xml = "<MappingSchema xmlns='http://www.welrero.nl/schemas/mapping/2007' SchemaVersion='2'><EntitySchema><Entities>"
                + "<Entity Name='TalvoLix.Foundation.Tests.Person'><Member Name='Id' IsKey='true' />" + members + "</Entity>"
                + "</Entities></EntitySchema><Mappings>" + map + "</Mappings></MappingSchema>";

            // The refusal comes while reading, before any Compile.
            var exception = Assert.Throws<MappingSchemaException>(() => Read(xml));

            Assert.Contains(message, exception.Message);
        }

        [Fact]
        public void RefusesAnEntityWithoutKeyWhenCompiled()
        {
            // Organization has a Name member but no key, and reading accepts that.
            MappingSchema mapping = Read("<MappingSchema xmlns='http://www.welrero.nl/schemas/mapping/2007' SchemaVersion='2'><EntitySchema><Entities>"
                + "<Entity Name='TalvoLix.Foundation.Tests.Organization'><Member Name='Name' /></Entity>"
                + "</Entities></EntitySchema><Mappings /></MappingSchema>");

            var exception = Assert.Throws<MappingSchemaException>(() => mapping.EntitySchema.Compile());

            Assert.Equal("Mapping schema: the entity TalvoLix.Foundation.Tests.Organization has no key member.", exception.Message);
        }

        [Fact]
        public void RefusesKeysForATypeTheMappingDoesNotHold()
        {
            MappingSchema mapping = TestSession.ReadMapping();

            var exception = Assert.Throws<ContextException>(() => ObjectKeyManager.CreateEmptyObjectKey(mapping, typeof(Unmapped)));

            // The CLR full name of a nested class joins the outer and inner class names with +.
            Assert.Equal("The type 'TalvoLix.Foundation.Tests.MappingTests+Unmapped' is not in the mapping schema.", exception.Message);
        }

        [Serializable]
        public class Unmapped : BusinessObject
        {
        }

        private static MappingSchema Read(string xml)
        {
            // Reads over the same static schema the provider returns.
            var mapping = new MappingSchema(TestSqlPersistenceProvider.Schema);
            mapping.Read(new XPathDocument(new StringReader(xml)));
            return mapping;
        }
    }
}
