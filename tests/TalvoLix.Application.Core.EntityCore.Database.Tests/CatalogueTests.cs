using System;
using System.Linq;
using System.Threading.Tasks;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// The facades over the part's other tables: the invoices of a contract.
    /// </summary>
    public class CatalogueTests
    {
        public CatalogueTests()
        {
            Database.Start();
        }

        [Fact]
        public async Task ReadsTheInvoicesOfAContractAndTheirDetails()
        {
            Administration administration = await Database.SaveAdministration();
            Person contractee = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Dekker", Type = "Person" });
            ContractType type = await Database.Save(new ContractType { Id = Guid.NewGuid(), Name = "Lidmaatschap", AdministrationId = administration.Id });
            Contract contract = await Database.Save(new Contract { Id = Guid.NewGuid(), ContracteeId = contractee.Id, ContractTypeId = type.Id });
            Invoice invoice = await Database.Save(new Invoice { Id = Guid.NewGuid(), ContractId = contract.Id, AdministrationId = administration.Id, Number = 1, Date = DateTime.Today });
            await Database.Save(new InvoiceDetail { Id = Guid.NewGuid(), InvoiceId = invoice.Id, Description = "Contributie", Value = 25m });

            var facade = new InvoiceFacade<InvoiceDTO, Invoice>();
            Assert.Equal(invoice.Id, Assert.Single(facade.GetInvoicesByContractIdPaged(contract.Id, 1, 10)).Id);
            Assert.Equal("Contributie", Assert.Single(new InvoiceFacade<InvoiceDTO, Invoice>().GetInvoiceDetailsByInvoiceId(invoice.Id)).Description);
        }
    }
}
