/*
 * Exercises the entity-core facades against the database that Database.Start prepares; xUnit runs
 * the constructor once per test. Rows that a test needs but does not test are written straight
 * through Database.Save. Their names are made distinct with Database.Unique, so tests sharing the
 * database do not collide. The facade under test then adds, reads, pages, updates or deletes,
 * usually through a new facade instance for each call. SQL reads through SqlHelper check what a
 * facade stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The facades over contracts and products: contracts and their details, meetings with their
    /// participants, documents, stored selections and profiles, memberships and their types, and the
    /// invoices of a contract.
    /// </summary>
    public class CatalogueTests
    {
        public CatalogueTests()
        {
            Database.Start();
        }

        /// <summary>
        /// Saves an administration, a person, a contract type of that administration with a unique
        /// name built from typeName, and a contract of that type for the person. Only the person
        /// and the contract are returned.
        /// </summary>
        private static async Task<(Person, Contract)> SaveContract(string typeName)
        {
            Administration administration = await Database.SaveAdministration();
            Person contractee = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Dekker", Type = "Person" });
            ContractType type = await Database.Save(new ContractType { Id = Guid.NewGuid(), Name = Database.Unique(typeName), AdministrationId = administration.Id });
            Contract contract = await Database.Save(new Contract { Id = Guid.NewGuid(), ContracteeId = contractee.Id, ContractTypeId = type.Id });
            return (contractee, contract);
        }

        [Fact]
        public async Task AddsAShopOrderToAContractReadsItByContractAndPartyAndUpdatesIt()
        {
            Administration administration = await Database.SaveAdministration();
            Person contractee = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Mulder", Type = "Person" });
            Person other = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Bos", Type = "Person" });
            ContractType type = await Database.Save(new ContractType { Id = Guid.NewGuid(), Name = Database.Unique("Abonnement"), AdministrationId = administration.Id });
            var contract = new ContractDTO { Id = Guid.NewGuid(), ContracteeId = contractee.Id, ContractTypeId = type.Id, Description = "Tijdschrift" };
            // The contract goes in through the facade as a DTO rather than through Database.Save,
            // so the facade's add path is covered too. The order is then added as a detail of that
            // contract.
            await new ContractFacade<ContractDTO, Contract>().Add(contract);
            var order = new ShopOrderDetailDTO { Id = Guid.NewGuid(), ContractId = contract.Id, ReceiverId = contractee.Id, Quantity = 2, Description = "Jaargang" };
            await new ContractFacade<ContractDTO, Contract>().AddShopOrderDetail(order);

            // The type is looked up by name within the administration; its unique name means
            // exactly one match is expected.
            Assert.Equal(type.Id, Assert.Single(new ContractFacade<ContractDTO, Contract>().GetContractTypeForAdministration(type.Name, administration.Id)).Id);
            // The paged reads are called with 1 and 10 as their page arguments and return the
            // contractee's one contract.
            Assert.Equal(contract.Id, Assert.Single(new ContractFacade<ContractDTO, Contract>().GetContractsByPartyIdPaged(contractee.Id, 1, 10)).Id);
            Assert.Equal("Jaargang", Assert.Single(new ContractFacade<ContractDTO, Contract>().GetContractDetailsByContractIdPaged(contract.Id, 1, 10)).Description);
            Assert.Equal(order.Id, Assert.Single(new ContractFacade<ContractDTO, Contract>().GetContractDetailsByPartyIdPaged(contract.Id, contractee.Id, 1, 10)).Id);
            // For a party with no detail on the contract, the paged read returns null rather than
            // an empty list.
            Assert.Null(new ContractFacade<ContractDTO, Contract>().GetContractDetailsByPartyIdPaged(contract.Id, other.Id, 1, 10));
            ContractDetailDTO detail = await new ContractFacade<ContractDTO, Contract>().GetContractDetailById(order.Id);
            detail.Description = "Jaargang 2";
            // The detail read back by id is changed and saved through UpdateContractDetail. The
            // no-tracking read then sees the new description from the store.
            await new ContractFacade<ContractDTO, Contract>().UpdateContractDetail(detail);
            Assert.Equal("Jaargang 2", new ContractFacade<ContractDTO, Contract>().GetContractDetailByIdWithNoTracking(order.Id).Description);
        }

        [Fact]
        public async Task AddsAMembershipAndUpdatesItAsMembershipAndAsContractDetail()
        {
            (Person member, Contract contract) = await SaveContract("Lidmaatschap");
            MembershipType type = await Database.Save(new MembershipType { Id = Guid.NewGuid(), Name = Database.Unique("Gewoon lid") });
            var membership = new MembershipDTO { Id = Guid.NewGuid(), ContractId = contract.Id, ReceiverId = member.Id, MembershipTypeId = type.Id, Description = "Lid" };

            // A membership is also a contract detail. After UpdateMembership, reading the same id
            // as a contract detail shows the new description, and an update made through the
            // contract facade is read back as well.
            await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().AddMembership(membership);
            membership.Description = "Erelid";
            await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().UpdateMembership(membership);
            ContractDetailDTO detail = await new ContractFacade<ContractDTO, Contract>().GetContractDetailById(membership.Id);
            string afterMembershipUpdate = detail.Description;
            detail.Description = "Oud-lid";
            await new ContractFacade<ContractDTO, Contract>().UpdateContractDetail(detail);

            Assert.Equal("Erelid", afterMembershipUpdate);
            Assert.Equal("Oud-lid", new ContractFacade<ContractDTO, Contract>().GetContractDetailByIdWithNoTracking(membership.Id).Description);
            // An unknown id yields null rather than an exception.
            Assert.Null(await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().GetMembershipById(Guid.NewGuid()));
        }

        [Fact]
        public async Task PagesTheMembershipsOfAnAdministration()
        {
            Administration administration = await Database.SaveAdministration();
            (Person member, Contract contract) = await SaveContract("Lidmaatschap");
            MembershipType type = await Database.Save(new MembershipType { Id = Guid.NewGuid(), Name = Database.Unique("Gewoon lid"), AdministrationId = administration.Id });
            // A second type with no administration. Its membership on the same contract must stay
            // out of the administration's page.
            MembershipType otherType = await Database.Save(new MembershipType { Id = Guid.NewGuid(), Name = Database.Unique("Gewoon lid") });
            var membership = new MembershipDTO { Id = Guid.NewGuid(), ContractId = contract.Id, ReceiverId = member.Id, MembershipTypeId = type.Id };
            await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().AddMembership(membership);
            await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().AddMembership(new MembershipDTO { Id = Guid.NewGuid(), ContractId = contract.Id, ReceiverId = member.Id, MembershipTypeId = otherType.Id });

            // Only administrationId is passed and the other paging arguments keep their defaults.
            // The page holds just the membership whose type belongs to the administration.
            PagedResults<MembershipPagedDTO> page = await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().GetAllPagedWithProfile(administrationId: administration.Id);

            Assert.Equal(membership.Id, Assert.Single(page.Results).Id);
        }

        [Fact]
        public async Task AddsAMembershipTypeUnderItsExistingCategory()
        {
            Administration administration = await Database.SaveAdministration();
            ProductCategory category = await Database.Save(new ProductCategory { Id = Guid.NewGuid(), Name = Database.Unique("Lidmaatschappen"), AdministrationId = administration.Id });
            var type = new MembershipTypeDTO { Id = Guid.NewGuid(), Name = Database.Unique("Jeugdlid"), ProductCategoryId = category.Id, ProductCategoryName = category.Name };

            await new MembershipTypeFacade<MembershipTypeDTO, MembershipType>().Add(type);

            var parameters = new Dictionary<string, object> { { "id", type.Id }, { "name", category.Name } };
            // The DTO carried the id and name of an existing category, and after Add the product
            // row points at that category's id.
            Assert.Equal(category.Id.ToString(), Assert.Single(SqlHelper.GetSqlResultList("select ProductCategoryId from Product where Id = @id", parameters))["ProductCategoryId"]);
            // The category name still has a single row, so Add did not make a second category.
            Assert.Single(SqlHelper.GetSqlResultList("select Id from ProductCategory where Name = @name", parameters));
        }

        [Fact]
        public async Task PagesTheMeetingsOfAnAdministrationWithTheirProfiles()
        {
            Administration administration = await Database.SaveAdministration();
            Meeting first = await Database.Save(new Meeting { Id = Guid.NewGuid(), Name = "Ledenavond", AdministrationId = administration.Id });
            Meeting second = await Database.Save(new Meeting { Id = Guid.NewGuid(), Name = "Excursie", AdministrationId = administration.Id });

            // Ordering by Name puts "Excursie" before "Ledenavond", so the second meeting saved
            // comes first. Each result's Profile is a JSON object that carries Name and Id.
            PagedResults<MeetingPagedDTO> page = await new ProductFacade<MeetingDTO, Meeting>().GetAllPagedWithProfile(orderBy: "Name", administrationId: administration.Id);

            Assert.Equal(new[] { "Excursie", "Ledenavond" }, page.Results.Select(meeting => (string)((JObject)meeting.Profile)["Name"]));
            Assert.Equal(second.Id, (Guid)((JObject)page.Results.First().Profile)["Id"]);
        }

        [Fact]
        public async Task FindsAMeetingItsParticipantsAndDocumentsAndSelectsItByAStoredLinqSelection()
        {
            string name = Database.Unique("Jaarvergadering");
            var meeting = new MeetingDTO { Id = Guid.NewGuid(), Name = name, Date = DateTime.Today };
            // The meeting is added through ProductFacade, so GetByName and the document calls
            // below act on a product the facade made.
            await new ProductFacade<MeetingDTO, Meeting>().Add(meeting);
            Person person = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Deelnemer", Type = "Person" });
            Participant participant = await Database.Save(new Participant { Id = Guid.NewGuid(), MeetingId = meeting.Id, PartyId = person.Id, ObjectName = "Deelnemer", Type = "Participant" });
            var agenda = new DocumentDTO { Id = Guid.NewGuid(), Name = "Agenda", ProductId = meeting.Id };
            await new ProductFacade<MeetingDTO, Meeting>().AddDocument(agenda);
            string selection = Database.Unique("linq");
            // Stores a selection of type Linq whose expression compares Name with the meeting's
            // unique name. GetAllBySelectionPredicate looks this selection up by its code.
            await Database.Save(new Predicate { Code = selection, Type = "Linq", Expression = "Name == \"" + name + "\"" });

            Assert.Equal(meeting.Id, Assert.Single(new ProductFacade<MeetingDTO, Meeting>().GetByName(name)).Id);
            Assert.Equal(participant.Id, Assert.Single(await new ProductFacade<MeetingDTO, Meeting>().GetParticipantsByMeetingId(meeting.Id, 1, 10)).Id);
            Assert.Equal("Agenda", (await new ProductFacade<MeetingDTO, Meeting>().GetDocumentById(agenda.Id)).Name);
            // The selection is applied ordered by Name with page argument 1; an unknown code
            // yields null instead.
            Assert.Equal(meeting.Id, Assert.Single(await new ProductFacade<MeetingDTO, Meeting>().GetAllBySelectionPredicate(selection, "Name", 1)).Id);
            Assert.Null(await new ProductFacade<MeetingDTO, Meeting>().GetAllBySelectionPredicate(Database.Unique("unknown"), "Name", 1));
            await new ProductFacade<MeetingDTO, Meeting>().DeleteDocument(agenda.Id);
            // Deleting the document makes the same id read back as null.
            Assert.Null(await new ProductFacade<MeetingDTO, Meeting>().GetDocumentById(agenda.Id));
        }

        [Fact]
        public async Task FindsAShopProductByArticleCodeAndItsOrders()
        {
            (Person receiver, Contract contract) = await SaveContract("Bestelling");
            string articleCode = Database.Unique("ART");
            ShopProduct book = await Database.Save(new ShopProduct { Id = Guid.NewGuid(), Name = "Jaarboek", ArticleCode = articleCode });
            ShopOrderDetail order = await Database.Save(new ShopOrderDetail { Id = Guid.NewGuid(), ContractId = contract.Id, ReceiverId = receiver.Id, ShopProductId = book.Id, Quantity = 1 });

            Assert.Equal(book.Id, new ProductFacade<ShopProductDTO, ShopProduct>().GetByArticleCode(articleCode).Id);
            // The order detail links the book through ShopProductId and is found by it.
            Assert.Equal(order.Id, Assert.Single(new ProductFacade<ShopProductDTO, ShopProduct>().GetShopOrderDetailsByShopProductIdPaged(book.Id, 1, 10)).Id);
            // A fresh unique code matches no product, so the lookup returns null.
            Assert.Null(new ProductFacade<ShopProductDTO, ShopProduct>().GetByArticleCode(Database.Unique("ART")));
        }

        [Fact]
        public async Task ReadsTheInvoicesOfAContractAndTheirDetails()
        {
            (_, Contract contract) = await SaveContract("Lidmaatschap");
            // The invoice's administration is saved inline; it is not the one SaveContract made.
            Invoice invoice = await Database.Save(new Invoice { Id = Guid.NewGuid(), ContractId = contract.Id, AdministrationId = (await Database.SaveAdministration()).Id, Number = 1, Date = DateTime.Today });
            await Database.Save(new InvoiceDetail { Id = Guid.NewGuid(), InvoiceId = invoice.Id, Description = "Contributie", Value = 25m });

            var facade = new InvoiceFacade<InvoiceDTO, Invoice>();
            // The single invoice is found by its contract, and its details are then read by the
            // invoice id.
            Assert.Equal(invoice.Id, Assert.Single(facade.GetInvoicesByContractIdPaged(contract.Id, 1, 10)).Id);
            Assert.Equal("Contributie", Assert.Single(new InvoiceFacade<InvoiceDTO, Invoice>().GetInvoiceDetailsByInvoiceId(invoice.Id)).Description);
        }
    }
}
