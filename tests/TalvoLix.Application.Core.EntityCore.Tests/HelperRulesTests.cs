/*
 * Unit tests of shared helpers: paging a query by a member name, building filter expressions from
 * a member name, logging property and collection changes between two versions of an entity,
 * filling unset nullable enums with defaults, copying received scalar values onto stored ones, and
 * comparing a stored address's XML elements with a received address. The tests build their objects
 * in memory, and the constructor calls TestDatabase.EnsurePrepared before each test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    public class HelperRulesTests
    {
        public HelperRulesTests()
        {
            TestDatabase.EnsurePrepared();
        }

        [Fact]
        public void PagesAQueryByTheNamedMember()
        {
            // Names run from "Type 01" to "Type 45" in reverse order, so the expected first result
            // depends on the helper sorting them.
            IQueryable<AddressType> types = Enumerable.Range(1, 45).Select(i => new AddressType { Name = "Type " + i.ToString("00") }).Reverse().AsQueryable();

            // Page 3 of size 20 over 45 rows starts at index 40. After an ascending sort by Name,
            // that row is "Type 41".
            PagedResults<AddressType> lastPage = HelperMethods.CreatePagedResults(types, 3, 20, "Name", true);

            Assert.Equal(3, lastPage.TotalNumberOfPages);
            Assert.Equal(45, lastPage.TotalNumberOfRecords);
            // PageSize reports the 5 rows actually on the last page (45 − 40), not the requested
            // 20.
            Assert.Equal(5, lastPage.PageSize);
            Assert.Equal("Type 41", lastPage.Results.First().Name);
        }

        [Fact]
        public void FiltersOnStartDateWhenATypeHasNoDate()
        {
            // Party has no Date member, yet the filter is expected to compare StartDate instead.
            // The comparison includes the bound, so 1 January 2020 passes.
            var filter = HelperMethods.ApplyFilter<Party, DateTime>("Date", HelperMethods.FilterOperation.GreaterThanOrEqual, new DateTime(2020, 1, 1)).Compile();

            Assert.True(filter(new Party { StartDate = new DateTime(2020, 1, 1) }));
            Assert.False(filter(new Party { StartDate = new DateTime(2019, 12, 31) }));
            // AddressType offers neither member, so building the filter throws
            // MissingMemberException.
            Assert.Throws<MissingMemberException>(() => HelperMethods.ApplyFilter<AddressType, DateTime>("Date", HelperMethods.FilterOperation.Equal, DateTime.Now));
        }

        [Fact]
        public void RecordsChangedValuesAndTheDisplayTextOfChangedReferences()
        {
            var postal = new AddressType { Id = Guid.NewGuid(), Name = "Postadres" };
            var invoice = new AddressType { Id = Guid.NewGuid(), Name = "Factuuradres" };
            var before = new Address { Id = Guid.NewGuid(), AddressTypeId = postal.Id, AddressType = postal, Description = "Thuis", Priority = 1 };
            var after = new Address { Id = before.Id, AddressTypeId = invoice.Id, AddressType = invoice, Description = "Werk", Priority = 1, CreatedOn = DateTime.Now };

            // Beyond the type and description, AddressTypeId and CreatedOn also differ. The count
            // of 2 expects neither to appear as its own entry.
            List<MutationLogger.PropertyMutation> mutations = before.ProcessPropertyMutations(after);

            MutationLogger.PropertyMutation type = mutations.Single(m => m.PropertyName == "AddressType");
            // A changed reference records both ids and both display names, here the AddressType's
            // Name.
            Assert.Equal(new[] { postal.Id.ToString(), "Postadres", invoice.Id.ToString(), "Factuuradres" }, new[] { type.OldId, type.OldValue, type.NewId, type.NewValue });
            MutationLogger.PropertyMutation description = mutations.Single(m => m.PropertyName == "Description");
            Assert.Equal(new object[] { "Thuis", "Werk" }, new[] { description.OldValue, description.NewValue });
            Assert.Equal(2, mutations.Count);
        }

        [Fact]
        public void RecordsTheElementsAddedToAndRemovedFromCollections()
        {
            var kept = new Address { Id = Guid.NewGuid() };
            var removed = new Address { Id = Guid.NewGuid(), AddressType = new AddressType { Name = "E-mail" }, AddressElements = "<AddressElements xmlns=\"http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/E-mail\"><E-mail value=\"oud@example.org\" /></AddressElements>" };
            var added = new Address { Id = Guid.NewGuid() };
            var before = new Person { Id = Guid.NewGuid() };
            var after = new Person { Id = before.Id };
            before.Addresses.Add(kept);
            before.Addresses.Add(removed);
            after.Addresses.Add(kept);
            after.Addresses.Add(added);

            // The kept address is in both lists and is expected to produce no entry.
            List<MutationLogger.CollectionMutation> mutations = before.ProcessCollectionMutations(after);

            // The removed address's display name comes from its E-mail element value. The added
            // one has no type or elements and shows "-".
            Assert.Equal(new[] { "Remove:" + removed.Id + ":oud@example.org", "Add:" + added.Id + ":-" },
                mutations.Where(m => m.PropertyName == "Addresses").Select(m => m.Action + ":" + m.BusinessObjectId + ":" + m.DisplayName));
        }

        [Fact]
        public void GivesUnsetNullableEnumsTheirDefaultValue()
        {
            var meeting = new MeetingDTO { Type = MeetingType.Online };

            // Type was set before the call and keeps Online. The unset Status and
            // ParticipationMode are expected to take their defaults.
            meeting.InitializeScalarProperties();

            Assert.Equal(MeetingType.Online, meeting.Type);
            Assert.Equal(MeetingStatus.Preparation, meeting.Status);
            Assert.Equal(ParticipationMode.InviteOnly, meeting.ParticipationMode);
        }

        [Fact]
        public void LeavesUnsetNullableEnumsWithoutADefaultValueUnset()
        {
            var definition = new CharacteristicDefinitionDTO { Name = "Sport" };

            // CharacteristicType is a nullable enum with no default value, so it is expected to
            // stay null.
            definition.InitializeScalarProperties();

            Assert.Null(definition.CharacteristicType);
        }

        [Fact]
        public void UpdatesOnlyTheScalarValuesThatWereReceived()
        {
            var fromDb = new PersonDTO { Surname = "Jansen", Initials = "P.", CreatedOn = new DateTime(2020, 1, 1), StartDate = new DateTime(2020, 1, 1) };
            var received = new PersonDTO { Surname = "Janssen", Initials = null };

            // Only values present in received are copied, so Initials, null in received, keeps
            // "P.". CreatedOn and StartDate, unset in received, keep their stored dates.
            GenericHelpers.UpdateScalarProperties(fromDb, received);

            Assert.Equal(new[] { "Janssen", "P." }, new[] { fromDb.Surname, fromDb.Initials });
            Assert.Equal(new DateTime(2020, 1, 1), fromDb.CreatedOn);
            Assert.Equal(new DateTime(2020, 1, 1), fromDb.StartDate);
        }

        [Fact]
        public void ComparesAddressesByTheirTypeFields()
        {
            // The stored XML holds the postal address as attributes, such as Straatnaam,
            // Huisnummer, Postcode and Plaats, which the comparison matches to the DTO's fields.
            var stored = new Address
            {
                AddressType = new AddressType { Name = "Postadres" },
                AddressElements = "<AddressElements xmlns=\"http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/Postadres\"><Postadres_default Straatnaam=\"Dorpsstraat\" Huisnummer=\"12\" Toevoeging=\"\" Postcode=\"1234AB\" Plaats=\"Utrecht\" Land=\"\"><ExtraAdresregel></ExtraAdresregel></Postadres_default></AddressElements>"
            };
            var received = new PhysicalAddressDTO { StreetName = "Dorpsstraat", Number = "12", PostalCode = "1234AB", Place = "Utrecht" };

            Assert.True(HelperMethods.AreAddressesEqual("Postadres", received, stored));
            // A place differing only in letter case makes the addresses unequal, so the comparison
            // is case-sensitive.
            received.Place = "utrecht";
            Assert.False(HelperMethods.AreAddressesEqual("Postadres", received, stored));
        }
    }
}
