using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    public class MappingTests
    {
        private const string AddressNamespace = "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/";

        public MappingTests()
        {
            TestDatabase.EnsurePrepared();
        }

        private static Address StoredAddress(string typeName, string elements)
        {
            return new Address
            {
                Id = Guid.NewGuid(),
                AddressType = new AddressType { Id = Guid.NewGuid(), Name = typeName },
                AddressElements = $"<AddressElements xmlns=\"{AddressNamespace}{typeName}\">{elements}</AddressElements>"
            };
        }

        [Fact]
        public void MapsAPersonWithAddressesAndCharacteristicsToItsDTO()
        {
            var group = new CharacteristicGroup { Id = Guid.NewGuid(), Name = "Hobby's", Order = 1 };
            var definition = new CharacteristicDefinition { Id = Guid.NewGuid(), Name = "Sport", CharacteristicGroup = group };
            var person = new Person
            {
                Id = Guid.NewGuid(),
                Surname = "Jansen",
                Initials = "P.",
                Type = "Person",
            };
            person.Addresses.Add(StoredAddress("Postadres", "<Postadres_default Straatnaam=\"Dorpsstraat\" Toevoeging=\"a\" Huisnummer=\"12\" Postcode=\"1234AB\" Plaats=\"Utrecht\" Land=\"\"><ExtraAdresregel>Achterom</ExtraAdresregel></Postadres_default>"));
            person.Addresses.Add(StoredAddress("Telefoon", "<Telefoon Landnummer=\"31\" Abonneenummer=\"123456\" Netnummer=\"0301\" />"));
            person.Addresses.Add(StoredAddress("E-mail", "<E-mail value=\"p.jansen@example.org\" />"));
            person.Addresses.Add(StoredAddress("Facebook", "<Facebook value=\"https://www.facebook.com/pjansen\" />"));
            person.CharacteristicValues.Add(new CharacteristicValue { Id = Guid.NewGuid(), ActualValue = "Hockey", Definition = definition, CharacteristicDefinitionId = definition.Id });

            PersonDTO dto = Mapper.Map<PersonDTO>(person);

            Assert.Equal("Jansen", dto.Surname);
            Assert.Equal("Postadres", dto.PostalAddress.DerivedAddressType);
            Assert.Equal(new[] { "Dorpsstraat", "12", "a", "1234AB", "Utrecht", "Achterom" },
                new[] { dto.PostalAddress.StreetName, dto.PostalAddress.Number, dto.PostalAddress.Annex, dto.PostalAddress.PostalCode, dto.PostalAddress.Place, dto.PostalAddress.AdditionalAddressRow });
            Assert.Equal(new[] { "31", "0301", "123456" }, new[] { dto.PhoneNumber.CountryCode, dto.PhoneNumber.AreaCode, dto.PhoneNumber.Number });
            Assert.Equal("p.jansen@example.org", dto.EmailAddress.Address);
            Assert.Equal("https://www.facebook.com/pjansen", dto.Facebook.Address);
            Assert.Null(dto.InvoiceAddress);
            Assert.Null(dto.CellNumber);
            CharacteristicValueDTO value = Assert.Single(dto.CharacteristicValues);
            Assert.Equal("Hockey", value.ActualValue);
            Assert.Equal("Sport", value.Definition.Name);
            Assert.Equal("Hobby's", value.Definition.CharacteristicGroup.Name);
        }
    }
}
