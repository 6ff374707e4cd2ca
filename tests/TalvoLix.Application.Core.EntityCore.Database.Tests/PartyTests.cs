/*
 * Integration tests for the person, party and group facades against the configured database. They
 * cover login credentials, lookups of a person by several keys, the JSON profile with a supplier's
 * external id, group paging by administration, and updates of a party's administration and
 * characteristic values. Rows come from PersonFacade.Add, from Database.Save or from plain SQL
 * through SqlHelper. Some results are checked straight in the tables with SqlHelper queries. User
 * ids, SIDs, numbers and e-mail addresses are made unique per run because stored rows persist.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// PersonFacade and PartyFacade: logins (created, validated and changed), look-ups by number, SID, user id and e-mail address,
    /// a person's profile, and the updates of a party's administrations and characteristic values.
    /// </summary>
    public class PartyTests
    {
        public PartyTests()
        {
            Database.Start();
        }

        /// <summary>
        /// Adds a person through the facade rather than the repository, with only a surname. The
        /// DTO is returned so later calls can pass it back.
        /// </summary>
        private static async Task<PersonDTO> AddPerson(string surname)
        {
            var person = new PersonDTO { Id = Guid.NewGuid(), Surname = surname };
            await new PersonFacade().Add(person);
            return person;
        }

        [Fact]
        public async Task CreatesALoginValidatesItAndChangesItsPassword()
        {
            PersonDTO person = await AddPerson("Bakker");
            string userId = Database.Unique("bakker");

            await new PersonFacade().CreateLogin(new CredentialsDTO { PersonId = person.Id, UserId = userId, Password = "Geheim123" });
            PartyDTO validated = await new PersonFacade().ValidateLogin(new CredentialsDTO { UserId = userId, Password = "Geheim123" });
            // A wrong password throws a plain Exception wrapping an InvalidOperationException,
            // checked below. After the change the new password validates and the old one fails the
            // same way.
            Exception wrongPassword = await Assert.ThrowsAsync<Exception>(() => new PersonFacade().ValidateLogin(new CredentialsDTO { UserId = userId, Password = "Geheim124" }));
            await new PersonFacade().ChangePassword(new PersonPasswordDTO { UserId = userId, Password = "Nieuw456", RepeatPassword = "Nieuw456" });
            PartyDTO changed = await new PersonFacade().ValidateLogin(new CredentialsDTO { UserId = userId, Password = "Nieuw456" });

            // ValidateLogin is typed as PartyDTO, but for a person it must return a PersonDTO.
            Assert.Equal(person.Id, Assert.IsType<PersonDTO>(validated).Id);
            Assert.IsType<InvalidOperationException>(wrongPassword.InnerException);
            Assert.Equal(person.Id, changed.Id);
            await Assert.ThrowsAsync<Exception>(() => new PersonFacade().ValidateLogin(new CredentialsDTO { UserId = userId, Password = "Geheim123" }));
        }

        [Fact]
        public async Task RefusesLoginsItCannotMatch()
        {
            PersonDTO withoutLogin = await AddPerson("Smit");

            // Password and repeat differ, and the call must fail with the mismatch message.
            Exception mismatch = await Assert.ThrowsAsync<Exception>(() => new PersonFacade().ChangePassword(new PersonPasswordDTO { UserId = "smit", Password = "Nieuw456", RepeatPassword = "Nieuw457" }));
            Assert.Equal("The supplied passwords do not match", mismatch.Message);
            Exception unknownPerson = await Assert.ThrowsAsync<Exception>(() => new PersonFacade().CreateLogin(new CredentialsDTO { PersonId = Guid.NewGuid(), UserId = "x", Password = "y" }));
            Assert.Equal("Could not set Login credentials", unknownPerson.Message);
            // An unknown person for CreateLogin and an unknown user for ChangePassword both fail
            // with the same message.
            Exception unknownUser = await Assert.ThrowsAsync<Exception>(() => new PersonFacade().ChangePassword(new PersonPasswordDTO { UserId = Database.Unique("niemand"), Password = "a", RepeatPassword = "a" }));
            Assert.Equal("Could not set Login credentials", unknownUser.Message);
            Assert.Equal(withoutLogin.Id, (await new PersonFacade().GetById(withoutLogin.Id)).Id);
            // Unlike a wrong password, an unknown user id makes ValidateLogin return null instead
            // of throwing.
            Assert.Null(await new PersonFacade().ValidateLogin(new CredentialsDTO { UserId = Database.Unique("niemand"), Password = "a" }));
        }

        [Fact]
        public async Task FindsAPartyByNumberSidUserIdAndEmailAddress()
        {
            // A random number from 1000000 upward makes a clash with rows left by earlier runs
            // unlikely.
            int number = new Random().Next(1000000, int.MaxValue);
            string sid = Database.Unique("S-1-5-21"), userId = Database.Unique("jansen"), email = Database.Unique("jansen") + "@example.org";
            var person = new Person { Id = Guid.NewGuid(), Surname = "Jansen", Type = "Person", Number = number, SecurityIdentifier = sid, UserId = userId };
            await Database.Save(person);
            AddressType emailType = await Database.Save(new AddressType { Id = Guid.NewGuid(), Name = "E-mail" });
            // The e-mail address is an Address row of an E-mail address type, with the address in
            // ObjectName. GetByEmailAddress finds the person through it.
            await Database.Save(new Address { Id = Guid.NewGuid(), AddressTypeId = emailType.Id, PartyId = person.Id, ObjectName = email });

            Assert.Equal(person.Id, (await new PersonFacade().GetByNumber(number)).Id);
            Assert.Equal(person.Id, (await new PersonFacade().GetBySID(sid)).Id);
            Assert.Equal(person.Id, new PersonFacade().GetByUserId(userId).Id);
            Assert.Equal(person.Id, new PersonFacade().GetByEmailAddress(email).Id);
            // An address no party has gives null.
            Assert.Null(new PersonFacade().GetByEmailAddress(Database.Unique("niemand") + "@example.org"));
        }

        [Fact]
        public async Task ReadsAPersonByUserIdWithItsProfileAndTheIdItsSupplierKnowsItBy()
        {
            string userId = Database.Unique("visser"), supplierName = Database.Unique("Leverancier");
            Person person = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Visser", Type = "Person", UserId = userId });
            Organization organization = await Database.Save(new Organization { Id = Guid.NewGuid(), Name = supplierName, Type = "Organization" });
            ExternalSupplier supplier = await Database.Save(new ExternalSupplier { Name = supplierName, OrganizationId = organization.Id });
            // Links the person to the supplier under external id V-17. The supplier name passed to
            // GetByUserId below selects this link.
            await Database.Save(new ExternalSupplierParty { ExternalId = "V-17", PartyId = person.Id, ExternalSupplierId = supplier.Id });

            var forSupplier = (JObject)(await new PersonFacade().GetByUserId(userId, supplierName)).Profile;
            // With an empty supplier name the profile still has a SupplierExternalId key, but its
            // value is JSON null.
            var forNoSupplier = (JObject)(await new PersonFacade().GetByUserId(userId, "")).Profile;

            Assert.Equal(person.Id, (Guid)forSupplier["Id"]);
            Assert.Equal("Visser", (string)forSupplier["Surname"]);
            Assert.Equal("V-17", (string)forSupplier["SupplierExternalId"]);
            Assert.Equal(JTokenType.Null, forNoSupplier["SupplierExternalId"].Type);
            // An unknown user id gives null rather than a profile.
            Assert.Null(await new PersonFacade().GetByUserId(Database.Unique("niemand"), supplierName));
        }

        [Fact]
        public async Task PagesTheGroupsOfAnAdministration()
        {
            Administration administration = await Database.SaveAdministration();
            Group group = await Database.Save(new Group { Id = Guid.NewGuid(), Name = Database.Unique("Bestuur"), Type = "Group" });
            // A second group that belongs to no administration; the page must hold only the linked
            // group.
            await Database.Save(new Group { Id = Guid.NewGuid(), Name = Database.Unique("Bestuur"), Type = "Group" });
            // The link is written with plain SQL into PartyAdministration, the same table the last
            // test checks after UpdateAdministration.
            SqlHelper.ExecuteSqlStatement("insert into PartyAdministration (PartyId, AdministrationId) values (@partyId, @administrationId)",
                new Dictionary<string, object> { { "partyId", group.Id }, { "administrationId", administration.Id } });

            PagedResults<GroupPagedDTO> page = await new GroupFacade().GetAllPagedWithProfile(administrationId: administration.Id);

            Assert.Equal(group.Id, Assert.Single(page.Results).Id);
        }

        [Fact]
        public async Task AddsAnAdministrationAndCharacteristicValuesToAParty()
        {
            PersonDTO person = await AddPerson("Vermeer");
            Administration administration = await Database.SaveAdministration();
            CharacteristicDefinition colour = await Database.Save(new CharacteristicDefinition { Id = Guid.NewGuid(), Name = "Kleur", CharacteristicType = "String" });
            var definition = new CharacteristicDefinitionDTO { Id = colour.Id };

            await new PersonFacade().UpdateAdministration(person, new AdministrationDTO { Id = administration.Id });
            await new PersonFacade().UpdateCharacteristicValues(person, new List<CharacteristicValueDTO> { new CharacteristicValueDTO { ActualValue = "Blauw", Definition = definition } });
            // A second update with the same definition replaces the value: the table check below
            // finds a single row, holding Groen.
            await new PersonFacade().UpdateCharacteristicValues(person, new List<CharacteristicValueDTO> { new CharacteristicValueDTO { ActualValue = "Groen", Definition = definition } });

            var parameters = new Dictionary<string, object> { { "partyId", person.Id } };
            // SqlHelper returns rows as string dictionaries, so the id is compared in its ToString
            // form.
            Assert.Equal(administration.Id.ToString(), Assert.Single(SqlHelper.GetSqlResultList("select AdministrationId from PartyAdministration where PartyId = @partyId", parameters))["AdministrationId"]);
            Dictionary<string, string> value = Assert.Single(SqlHelper.GetSqlResultList("select ActualValue, CreatedOn from CharacteristicValue where PartyId = @partyId", parameters));
            Assert.Equal("Groen", value["ActualValue"]);
            // CreatedOn is filled on the stored value.
            Assert.NotNull(value["CreatedOn"]);
        }
    }
}
