/*
 * Tests of facades that read the current HTTP request through HttpContext.Current: the signed-in
 * user's claims, a posted form, or a posted multipart file, each set up by WebApiRequest before
 * the facade is called. The HttpsServices fixture supplies services.StandIn, whose ServerUrl the
 * default administration points at and whose Store holds the addresses and received files the
 * tests read. Each test starts the database in the constructor, and Dispose clears
 * HttpContext.Current so one test's request and user don't carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// The jobs that read the Web API's request (the signed-in user's claims, a posted form or file)
    /// and those that call the product's web services (the stand-in over https on this machine).
    /// </summary>
    public class WebApiTests : IClassFixture<HttpsServices>, IDisposable
    {
        /// <summary>
        /// xUnit builds this IClassFixture once and passes the same instance to every test in the
        /// class, so its Store gathers data across tests.
        /// </summary>
        private readonly HttpsServices services;

        public WebApiTests(HttpsServices services)
        {
            Database.Start();
            this.services = services;
        }

        /// <summary>
        /// xUnit disposes the test class after each test; ending the request resets
        /// HttpContext.Current to null.
        /// </summary>
        public void Dispose()
        {
            WebApiRequest.End();
        }

        /// <summary>
        /// The Web API host's administration filter, as the configuration names it.
        /// </summary>
        private class AdministrationFilter : IFilter
        {
            /// <summary>
            /// The filter has no behaviour of its own. Only its presence in a configuration's
            /// Filters decides whether GetAdministrationIdToFilter returns the claim.
            /// </summary>
            public bool AllowMultiple => false;
        }

        /// <summary>
        /// The default administration, whose relation dossiers lie on the web-service stand-in.
        /// </summary>
        private async Task<Administration> SaveDefaultAdministration()
        {
            // Clears every existing default first so the administration saved next is the only row
            // with IsDefault set. Its relation dossiers live under /relaties on services.StandIn's
            // server.
            SqlHelper.ExecuteSqlStatement("update Administration set IsDefault = 0 where IsDefault = 1", new Dictionary<string, object>());
            return await Database.Save(new Administration { Id = Guid.NewGuid(), Name = Database.Unique("Administratie"), IsDefault = true, DefaultRelationDossierWebUrl = services.StandIn.ServerUrl + "/relaties" });
        }

        private static async Task<AddressType> AddressType(string name)
        {
            // Reuses an address type with this name when one exists, so repeated runs add no
            // duplicate types, and saves a new one otherwise.
            return (await new Repository<AddressType>().GetAllNoTracking()).FirstOrDefault(type => type.Name == name)
                ?? await Database.Save(new AddressType { Id = Guid.NewGuid(), Name = name });
        }

        [Fact]
        public async Task FindsThePartiesAnExternalSupplierKnowsByItsOwnIdsAndTheAdministrationToFilter()
        {
            string supplierName = Database.Unique("Leverancier");
            Organization organization = await Database.Save(new Organization { Id = Guid.NewGuid(), Name = supplierName, Type = "Organization" });
            ExternalSupplier supplier = await Database.Save(new ExternalSupplier { Name = supplierName, OrganizationId = organization.Id });
            Person first = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Kok", Type = "Person" });
            Person second = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Peters", Type = "Person" });
            string firstId = Database.Unique("L"), secondId = Database.Unique("L");
            // Both persons are known to the supplier only through these ExternalSupplierParty
            // rows, each with its own external id.
            await Database.Save(new ExternalSupplierParty { ExternalId = firstId, PartyId = first.Id, ExternalSupplierId = supplier.Id });
            await Database.Save(new ExternalSupplierParty { ExternalId = secondId, PartyId = second.Id, ExternalSupplierId = supplier.Id });
            Guid administrationId = Guid.NewGuid();
            var filtered = new HttpConfiguration();
            filtered.Filters.Add(new AdministrationFilter());

            // The user acts for the supplier's organization. The AdministrationId claim carries a
            // random Guid, so it can only come back from the claim itself.
            WebApiRequest.SignIn(new Claim("PartyId", organization.Id.ToString()), new Claim("ExternalSupplierId", supplier.Id.ToString()), new Claim("AdministrationId", administrationId.ToString()));
            PersonDTO foundByPartyFacade = await new PersonFacade().GetByExternalId(firstId);
            // The cast selects BaseFacade's synchronous GetByExternalId. It is expected to resolve
            // through the supplier mapping just like PersonFacade's async version.
            PersonDTO foundByBaseFacade = ((BaseFacade<PersonDTO, Person>)new PersonFacade()).GetByExternalId(secondId);

            Assert.Equal(first.Id, foundByPartyFacade.Id);
            Assert.Equal(firstId, foundByPartyFacade.ExternalId);
            Assert.Equal(second.Id, foundByBaseFacade.Id);
            // Only a configuration holding the AdministrationFilter yields the AdministrationId
            // claim; a bare configuration gives null.
            Assert.Equal(administrationId, GenericHelpers.GetAdministrationIdToFilter(filtered));
            Assert.Null(GenericHelpers.GetAdministrationIdToFilter(new HttpConfiguration()));

            // A user without the supplier claim looks among the parties' own external ids.
            WebApiRequest.SignIn(new Claim("PartyId", organization.Id.ToString()));
            // firstId exists only as a supplier mapping, so without the ExternalSupplierId claim
            // no person is found.
            Assert.Null(await new PersonFacade().GetByExternalId(firstId));
        }

        [Fact]
        public async Task AddsChangesAndDeletesAPartysAddressesAsThePostedFormSays()
        {
            AddressType email = await AddressType("E-mail"), website = await AddressType("Website"), phone = await AddressType("Telefoon");
            Person person = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Visser", Type = "Person" });
            // The posted form and the DTO are set up to agree. The first call is expected to
            // create all three addresses: e-mail, website and phone.
            WebApiRequest.PostForm(new Dictionary<string, string> { { "Person.EmailAddress.Address", "visser@example.org" } });
            await new PersonFacade().UpdateAddresses(new PersonDTO
            {
                Id = person.Id,
                EmailAddress = new DigitalAddressDTO { Address = "visser@example.org" },
                Website = new DigitalAddressDTO { Address = "https://visser.example" },
                PhoneNumber = new PhoneNumberDTO("Telefoon") { Number = "612345678" }
            });

            // The e-mail address is emptied in the form, the website changed; the form leaves the phone number out.
            WebApiRequest.PostForm(new Dictionary<string, string> { { "Person.EmailAddress.Address", "" }, { "Person.Website.Address", "https://visser.example/nieuw" } });
            // The phone number is absent from both form and DTO. The assertions below expect it to
            // survive, while the emptied e-mail is deleted.
            await new PersonFacade().UpdateAddresses(new PersonDTO
            {
                Id = person.Id,
                EmailAddress = new DigitalAddressDTO { Address = "" },
                Website = new DigitalAddressDTO { Address = "https://visser.example/nieuw" }
            });

            PersonDTO updated = await new PersonFacade().GetById(person.Id);
            Assert.Null(updated.EmailAddress);
            Assert.Equal("https://visser.example/nieuw", updated.Website.Address);
            Assert.Equal("612345678", updated.PhoneNumber.Number);
            // Two address rows remain for the person, the website and the phone number, so the
            // e-mail row was removed, not just blanked.
            Assert.Equal(2, SqlHelper.GetSqlResultList("select Id from Address where PartyId = @partyId", new Dictionary<string, object> { { "partyId", person.Id } }).Count);
        }

        [Fact]
        public async Task FindsAnAddressByPostcodeAndStreetNumberThroughTheControlService()
        {
            await SaveDefaultAdministration();
            // Both addresses go into services.StandIn's Store, the source the facade is expected
            // to query through the default administration.
            services.StandIn.Store.AddAddress("1234AB", "5", "Dorpsstraat", "Ergenshuizen");
            services.StandIn.Store.AddAddress("9876ZY", "12", "Kerkplein", "Nergensdorp");

            PhysicalAddressDTO first = await new AddressFacade().GetAddressByPostcode("1234AB", 5);
            PhysicalAddressDTO second = await new AddressFacade().GetAddressByPostcode("9876ZY", 12);
            // An unknown house number still yields a DTO, only with an empty StreetName, so the
            // assertion can read it without a null check.
            PhysicalAddressDTO unknown = await new AddressFacade().GetAddressByPostcode("1234AB", 7);

            Assert.Equal(new[] { "Dorpsstraat", "1234AB", "Ergenshuizen" }, new[] { first.StreetName, first.PostalCode, first.Place });
            Assert.Equal(new[] { "Kerkplein", "9876ZY", "Nergensdorp" }, new[] { second.StreetName, second.PostalCode, second.Place });
            Assert.Null(unknown.StreetName);
        }

        [Fact]
        public async Task UploadsAPostedFileToThePersonsRelationDossierCreatingTheDossierWhenThereIsNone()
        {
            Administration administration = await SaveDefaultAdministration();
            Person withoutDossier = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Hendriks", Type = "Person" });
            Person withDossier = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Dijkstra", Type = "Person" });
            await Database.Save(new Dossier { Id = Guid.NewGuid(), Name = "Dijkstra", AssociatedParty = withDossier.Id, Type = "Relation", DocumentLibraryUrl = "/relaties/dijkstra", AdministrationId = administration.Id, DocumentLibraryId = Guid.NewGuid() });

            // This person has no relation dossier, so the upload is expected to create one and
            // then store the file under its library URL.
            await new PersonFacade().UploadFileToRelationDossier(new PersonDTO { Id = withoutDossier.Id }, "Correspondentie", WebApiRequest.PostFile("brief.txt", Encoding.UTF8.GetBytes("Beste Hendriks")));
            // A folder path that starts with a slash, as the dossier's url ends without one.
            await new PersonFacade().UploadFileToRelationDossier(new PersonDTO { Id = withDossier.Id }, "/Correspondentie", WebApiRequest.PostFile("brief.txt", Encoding.UTF8.GetBytes("Beste Dijkstra")));

            // Finds the relation dossier the first upload created, whose DocumentLibraryUrl forms
            // part of the key of the uploaded file.
            Dossier created = new Repository<Dossier>().FirstNoTracking(d => d.AssociatedParty == withoutDossier.Id && d.Type == "Relation");
            IDictionary<string, byte[]> files = services.StandIn.Store.Files;
            // Stored files are keyed by the full https URL: the server's authority, the library
            // URL, the folder, then the file name.
            Assert.Equal("Beste Hendriks", Encoding.UTF8.GetString(files["https://" + new Uri(services.StandIn.ServerUrl).Authority + created.DocumentLibraryUrl + "/Correspondentie/brief.txt"]));
            Assert.Equal("Beste Dijkstra", Encoding.UTF8.GetString(files["https://" + new Uri(services.StandIn.ServerUrl).Authority + "/relaties/dijkstra/Correspondentie/brief.txt"]));
            // The person who already had a dossier still has exactly one, so the upload reused it.
            Assert.Single(new Repository<Dossier>().Search(d => d.AssociatedParty == withDossier.Id));
        }
    }
}
