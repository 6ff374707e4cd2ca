using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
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
                stream.Position = 0;
                copy = (Person)formatter.Deserialize(stream);
            }

            Assert.Equal(person.Id, copy.Id);
            Assert.Equal("Jan", copy.Name);
            Assert.Equal(person.BirthDate, copy.BirthDate);
            Assert.Equal(notes.OuterXml, copy.Notes.OuterXml);
            Assert.Equal("Welrero", copy.Organization.Name);
            Assert.Equal(person.Organization.Id, copy.Organization.Id);
            Assert.True(copy.ComparePassword("Geheim123"));
        }
    }
}
