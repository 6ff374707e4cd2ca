/*
 * Checks the AutoMapper maps between stored entities and their DTOs in both directions. Addresses
 * kept as namespaced XML in AddressElements are split into typed DTO properties and written back.
 * Characteristic values keep their definitions, widget fields are ordered and typed, and current
 * periods and statuses are picked by date. Each test builds entities in memory, maps them through
 * the static Mapper and asserts on the result. The constructor first makes sure the settings
 * database and AutoMapper are ready, because the address maps read settings such as the default
 * country.
 */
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
        /// <summary>
        /// Prefix of each stored address's XML namespace; StoredAddress appends the address type
        /// name to it directly, so a Telefoon address gets a namespace ending in Telefoon.
        /// </summary>
        private const string AddressNamespace = "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/";

        public MappingTests()
        {
            // xUnit builds a new instance for every test, so this runs before each one, but
            // TestDatabase does the actual preparation only once per run.
            TestDatabase.EnsurePrepared();
        }

        /// <summary>
        /// Builds an Address as it sits in the database: a fresh id, an AddressType with the given
        /// name, and the elements wrapped in an AddressElements root whose namespace ends in that
        /// same name.
        /// </summary>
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
            // The postal address uses the type name plus _default as its element. Its attributes
            // come in another order than the DTO properties, and the extra address row is a child
            // element rather than an attribute.
            person.Addresses.Add(StoredAddress("Postadres", "<Postadres_default Straatnaam=\"Dorpsstraat\" Toevoeging=\"a\" Huisnummer=\"12\" Postcode=\"1234AB\" Plaats=\"Utrecht\" Land=\"\"><ExtraAdresregel>Achterom</ExtraAdresregel></Postadres_default>"));
            // Each address type is told apart by its name, so these four fill four different DTO
            // properties while the invoice address and cell number stay unset.
            person.Addresses.Add(StoredAddress("Telefoon", "<Telefoon Landnummer=\"31\" Abonneenummer=\"123456\" Netnummer=\"0301\" />"));
            person.Addresses.Add(StoredAddress("E-mail", "<E-mail value=\"p.jansen@example.org\" />"));
            person.Addresses.Add(StoredAddress("Facebook", "<Facebook value=\"https://www.facebook.com/pjansen\" />"));
            // Both Definition and CharacteristicDefinitionId are set, as on an entity loaded with
            // its definition.
            person.CharacteristicValues.Add(new CharacteristicValue { Id = Guid.NewGuid(), ActualValue = "Hockey", Definition = definition, CharacteristicDefinitionId = definition.Id });

            PersonDTO dto = Mapper.Map<PersonDTO>(person);

            Assert.Equal("Jansen", dto.Surname);
            Assert.Equal("Postadres", dto.PostalAddress.DerivedAddressType);
            // Checked attribute by attribute: Straatnaam to StreetName, Huisnummer to Number,
            // Toevoeging to Annex, Postcode to PostalCode, Plaats to Place, and the
            // ExtraAdresregel child element to AdditionalAddressRow.
            Assert.Equal(new[] { "Dorpsstraat", "12", "a", "1234AB", "Utrecht", "Achterom" },
                new[] { dto.PostalAddress.StreetName, dto.PostalAddress.Number, dto.PostalAddress.Annex, dto.PostalAddress.PostalCode, dto.PostalAddress.Place, dto.PostalAddress.AdditionalAddressRow });
            // Landnummer 31 lands in CountryCode, Netnummer 0301 in AreaCode and Abonneenummer
            // 123456 in Number.
            Assert.Equal(new[] { "31", "0301", "123456" }, new[] { dto.PhoneNumber.CountryCode, dto.PhoneNumber.AreaCode, dto.PhoneNumber.Number });
            Assert.Equal("p.jansen@example.org", dto.EmailAddress.Address);
            Assert.Equal("https://www.facebook.com/pjansen", dto.Facebook.Address);
            // No Factuuradres or Mobiel address was added, so these DTO properties must be null,
            // not empty objects.
            Assert.Null(dto.InvoiceAddress);
            Assert.Null(dto.CellNumber);
            // Assert.Single also fails if the value is duplicated; the nested asserts check that
            // the definition and its group come through as DTOs.
            CharacteristicValueDTO value = Assert.Single(dto.CharacteristicValues);
            Assert.Equal("Hockey", value.ActualValue);
            Assert.Equal("Sport", value.Definition.Name);
            Assert.Equal("Hobby's", value.Definition.CharacteristicGroup.Name);
        }
        [Fact]
        public void MapsAddressDTOsToStoredElementsAndBack()
        {
            var invoiceType = new AddressType { Id = Guid.NewGuid(), Name = "Factuuradres" };
            // Fills the organization and attention lines as well, so the round trip to XML and
            // back is checked for each of these fields.
            var invoiceAddress = new PhysicalAddressDTO
            {
                DerivedAddressType = "Factuuradres",
                AddressType = invoiceType,
                StreetName = "Kerkstraat",
                Number = "7",
                PostalCode = "4321 BA",
                Place = "Breda",
                Country = "Nederland",
                OrganizationName = "Vereniging",
                Attn = "Penningmeester"
            };
            // No area code is given, and reading back must give null for it.
            var cellNumber = new PhoneNumberDTO("Mobiel") { AddressType = new AddressType { Id = Guid.NewGuid(), Name = "Mobiel" }, CountryCode = "31", Number = "0612345678" };

            Address storedInvoiceAddress = Mapper.Map<Address>(invoiceAddress);
            Address storedCellNumber = Mapper.Map<Address>(cellNumber);
            // The types are assigned to the mapped entities before the checks below, which read
            // the type id and the type name derived back from the stored address.
            storedInvoiceAddress.AddressType = invoiceType;
            storedCellNumber.AddressType = cellNumber.AddressType;

            Assert.Equal(invoiceType.Id, storedInvoiceAddress.AddressTypeId);
            // The settings table has StoreDefaultCountry set, so the default country is stored too.
            Assert.Contains("Land=\"Nederland\"", storedInvoiceAddress.AddressElements);
            // The stored element is named after the type plus _default, the same form
            // StoredAddress is given in the other tests.
            Assert.Contains("Factuuradres_default", storedInvoiceAddress.AddressElements);
            PhysicalAddressDTO readInvoiceAddress = Mapper.Map<PhysicalAddressDTO>(storedInvoiceAddress);
            Assert.Equal(new[] { "Kerkstraat", "7", "4321 BA", "Breda", "Nederland", "Vereniging", "Penningmeester", "Factuuradres" },
                new[] { readInvoiceAddress.StreetName, readInvoiceAddress.Number, readInvoiceAddress.PostalCode, readInvoiceAddress.Place, readInvoiceAddress.Country, readInvoiceAddress.OrganizationName, readInvoiceAddress.Attn, readInvoiceAddress.DerivedAddressType });
            PhoneNumberDTO readCellNumber = Mapper.Map<PhoneNumberDTO>(storedCellNumber);
            Assert.Equal(new[] { "31", "0612345678", null }, new[] { readCellNumber.CountryCode, readCellNumber.Number, readCellNumber.AreaCode });
        }

        [Fact]
        public void MapsAPartyDTOWithCharacteristicValuesToItsEntity()
        {
            var definition = new CharacteristicDefinitionDTO { Id = Guid.NewGuid(), Name = "Sport" };
            var dto = new PersonDTO { Id = Guid.NewGuid(), Surname = "Jansen" };
            dto.CharacteristicValues = new List<CharacteristicValueDTO> { new CharacteristicValueDTO { Id = Guid.NewGuid(), ActualValue = "Hockey", Definition = definition } };

            // The source is a PersonDTO, but the map is asked for by the PartyDTO to Party pair,
            // so the base type map has to carry the id and the characteristic values.
            Party party = Mapper.Map<PartyDTO, Party>(dto);

            Assert.Equal(dto.Id, party.Id);
            CharacteristicValue value = Assert.Single(party.CharacteristicValues);
            Assert.Equal("Hockey", value.ActualValue);
            // Only the DTO's Definition is set, so the entity's foreign key has to be taken from
            // Definition.Id.
            Assert.Equal(definition.Id, value.CharacteristicDefinitionId);
        }

        [Fact]
        public void MapsWidgetFieldsInTheirPositionWithTheirDataType()
        {
            var definition = new WelreroPartDefinition { Id = Guid.NewGuid(), Name = "Leden" };
            // Added in reverse position order, Lid sinds at 2 before Naam at 1, so the DTO order
            // shows sorting by Position and not by insertion.
            definition.Fields.Add(new WelreroPartField { Id = Guid.NewGuid(), Name = "Lid sinds", Position = 2, DataType = "DateTime", ControlType = "MultipleChoice" });
            definition.Fields.Add(new WelreroPartField { Id = Guid.NewGuid(), Name = "Naam", Position = 1, DataType = "String" });

            WelreroPartDefinitionDTO dto = Mapper.Map<WelreroPartDefinitionDTO>(definition);

            Assert.Equal(new[] { "Naam", "Lid sinds" }, dto.Fields.Select(f => f.Name));
            // The data type names become System types: String gives string and DateTime gives
            // DateTime.
            Assert.Equal(new[] { typeof(string), typeof(DateTime) }, dto.Fields.Select(f => f.DataType));
            // The control type text becomes the enum value; Naam has no control type and is not
            // checked here.
            Assert.Equal(Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums.WelreroPartControlType.MultipleChoice, dto.Fields.Last().ControlType);
        }

        [Fact]
        public void MapsAMeetingWithItsLocationAndWhetherItIsFull()
        {
            var location = new Organization { Id = Guid.NewGuid(), Name = "Buurthuis" };
            location.Addresses.Add(StoredAddress("Bezoekadres", "<Bezoekadres_default Straatnaam=\"Plein\" Huisnummer=\"1\" Postcode=\"1000AA\" Plaats=\"Amsterdam\" />"));
            // Two participants against a maximum of two, so the limit counts as reached when the
            // count equals the maximum.
            var meeting = new Meeting { Id = Guid.NewGuid(), Name = "Jaarvergadering", LocationParty = location, MaximumParticipants = 2, ProductCategory = new ProductCategory { Name = "Vergadering" } };
            meeting.Participants.Add(new Participant { Id = Guid.NewGuid() });
            meeting.Participants.Add(new Participant { Id = Guid.NewGuid() });

            MeetingDTO dto = Mapper.Map<MeetingDTO>(meeting);

            // Joins the organization name, street with house number, and postal code with place
            // from its Bezoekadres address.
            Assert.Equal("Buurthuis, Plein 1, 1000AA Amsterdam", dto.LocationString);
            Assert.True(dto.MaximumAmountOfParticipantsReached);
            // ProductCategoryName is flattened from ProductCategory.Name by AutoMapper's naming
            // convention for nested members.
            Assert.Equal("Vergadering", dto.ProductCategoryName);
        }

        [Fact]
        public void MapsARegisterSubscriptionWithItsCurrentPeriodAndStatus()
        {
            var subscription = new RegisterSubscription { Id = Guid.NewGuid() };
            // The current period runs from a year ago to a year ahead. The old one ends on the
            // very day this one starts, so the pick must rest on today lying within the range.
            var current = new AssessmentPeriod { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) };
            subscription.AssessmentPeriods.Add(new AssessmentPeriod { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddYears(-3), EndDate = DateTime.Today.AddYears(-1) });
            subscription.AssessmentPeriods.Add(current);
            // One status started yesterday and one starts tomorrow; the test expects the one
            // already started.
            var currentStatus = new AssignedStatus { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddDays(-1) };
            subscription.AssignedStatus.Add(new AssignedStatus { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddDays(1) });
            subscription.AssignedStatus.Add(currentStatus);

            RegisterSubscriptionDTO dto = Mapper.Map<RegisterSubscriptionDTO>(subscription);

            Assert.Equal(current.Id, dto.AssessmentPeriod.Id);
            Assert.Equal(currentStatus.Id, dto.AssignedStatus.Id);
        }

        [Fact]
        public void MapsARegisterSubscriptionPeriodAndStatusAsCurrentOnTheirFirstAndLastDay()
        {
            var subscription = new RegisterSubscription { Id = Guid.NewGuid() };
            // The period ends today and the status starts today, which checks that both bounds are
            // inclusive.
            var period = new AssessmentPeriod { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today };
            var status = new AssignedStatus { Id = Guid.NewGuid(), StartDate = DateTime.Today };
            subscription.AssessmentPeriods.Add(period);
            subscription.AssignedStatus.Add(status);

            RegisterSubscriptionDTO dto = Mapper.Map<RegisterSubscriptionDTO>(subscription);

            // The ?. turns a missing pick into an assertion failure rather than a
            // NullReferenceException.
            Assert.Equal(period.Id, dto.AssessmentPeriod?.Id);
            Assert.Equal(status.Id, dto.AssignedStatus?.Id);
        }

        [Fact]
        public void KeepsTheStoredValuesOfAGroupThatTheReceivedGroupLeavesEmpty()
        {
            var group = new Group { Id = Guid.NewGuid(), Name = "Bestuur", Description = "Dagelijks bestuur" };

            // Maps onto the existing entity: the DTO leaves Description null and the stored
            // description must survive, while Name is overwritten.
            Mapper.Map(new GroupDTO { Id = group.Id, Name = "Algemeen bestuur" }, group);

            Assert.Equal(new[] { "Algemeen bestuur", "Dagelijks bestuur" }, new[] { group.Name, group.Description });
        }

        [Fact]
        public void GivesAClassificationDTOTheIdentityTheFacadesRead()
        {
            var classification = new Classification { Id = Guid.NewGuid(), Name = "Bestuur" };

            // Typed as IBusinessObject, so the Id checked is the one read through that interface.
            IBusinessObject dto = Mapper.Map<ClassificationDTO>(classification);

            Assert.Equal(classification.Id, dto.Id);
        }
    }
}
