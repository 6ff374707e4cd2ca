/*
 * Checks that business objects survive both serializations. BinaryFormatter keeps a Person's
 * values, its XML notes, its referenced Organization with its Id, and its password hash.
 * XmlSerializer writes each object as its own element under BusinessObjects, with a reference
 * written as an idref. It also reads back a name that holds markup characters.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Welrero.CommunicationCentre.Foundation.Serialization;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void ABusinessObjectSurvivesBinarySerializationWithTheObjectsItRefersTo()
        {
            var notes = new XmlDocument();
            notes.LoadXml("<note xmlns='urn:notes'>Calls back on Monday</note>");
            // The person is made with new, not through a session, so binary serialization is
            // tested on a plain object graph.
            var person = new Person
            {
                Name = "Jan",
                BirthDate = new DateTime(1980, 5, 17),
                Notes = notes,
                Organization = new Organization { Name = "Welrero" }
            };
            person.SetPassword("Geheim123");

            Person copy;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, person);
                // The stream is rewound so that Deserialize reads from the start of what was
                // written.
                stream.Position = 0;
                copy = (Person)formatter.Deserialize(stream);
            }

            Assert.Equal(person.Id, copy.Id);
            Assert.Equal("Jan", copy.Name);
            Assert.Equal(person.BirthDate, copy.BirthDate);
            Assert.Equal(notes.OuterXml, copy.Notes.OuterXml);
            Assert.Equal("Welrero", copy.Organization.Name);
            Assert.Equal(person.Organization.Id, copy.Organization.Id);
            // The hash comes across too, so the copy accepts the original password.
            Assert.True(copy.ComparePassword("Geheim123"));
        }

        [Fact]
        public void ABusinessObjectSerializesToXmlWithAReferenceToTheObjectItRefersTo()
        {
            using (var session = TestSession.Create())
            {
                var person = session.Create<Person>();
                person.Name = "Jan";
                person.Organization = session.Create<Organization>();
                person.Organization.Name = "Welrero";

                // With these arguments the referenced organization appears twice: once as an idref
                // inside the person, and once as its own element holding its Name.
                var xml = (XmlDocument)XmlSerializer.Serialize(person, true, 2);

                Assert.Equal("Jan", xml.SelectSingleNode("/BusinessObjects/Person[@id='" + person.Id + "']/Name").InnerText);
                Assert.Equal(person.Organization.Id.ToString(), xml.SelectSingleNode("/BusinessObjects/Person/Organization/Organization/@idref").Value);
                Assert.Equal("Welrero", xml.SelectSingleNode("/BusinessObjects/Organization[@id='" + person.Organization.Id + "']/Name").InnerText);
            }
        }

        [Fact]
        public void AStringWithMarkupCharactersSurvivesXmlSerialization()
        {
            using (var session = TestSession.Create())
            {
                var organization = session.Create<Organization>();
                organization.Name = "Jansen & Zn <bv>";

                var xml = XmlSerializer.Serialize(organization, true, 1);
                // The name is changed before reading back, so the copy's value must come from the
                // XML and not from the live object.
                organization.Name = "Welrero";
                var copy = (Organization)XmlSerializer.Deserialize(session, xml, true);

                Assert.Equal("Jansen & Zn <bv>", copy.Name);
            }
        }
    }
}
