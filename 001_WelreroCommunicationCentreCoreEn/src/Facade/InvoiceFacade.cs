/*
 * Reads invoices and their detail lines through two repositories that it creates itself, and maps
 * the entities to DTOs with the static AutoMapper Mapper. The paged methods turn a 1-based page
 * number into a row offset, sort the rows, then skip and take. The unpaged lookups return every
 * match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class InvoiceFacade<TInvoiceDTO, TInvoiceEntity> : BaseFacade<TInvoiceDTO, TInvoiceEntity> where TInvoiceDTO: InvoiceDTO where TInvoiceEntity: Invoice
    {
        private readonly Repository<Invoice> invoiceRepository;
        private readonly Repository<InvoiceDetail> invoiceDetailRepository;


        public InvoiceFacade()
        {
            invoiceRepository = new Repository<Invoice>();
            invoiceDetailRepository = new Repository<InvoiceDetail>();
        }

        public List<InvoiceDTO> GetInvoicesByContractIdPaged(Guid contractId, int page, int pageSize) {

            List<Invoice> invoicesByContractIdPaged = new List<Invoice>(); ;

            // Page numbers start at 1. For example, page 3 with pageSize 20 gives a skip of 40, so
            // rows 41 to 60 of the NameDebtor ordering come back.
            int skip = (page - 1) * pageSize;

            invoicesByContractIdPaged = invoiceRepository.Search(x => x.ContractId == contractId).OrderBy(x => x.NameDebtor)
                .Skip(skip).Take(pageSize).ToList();

            return Mapper.Map<List<InvoiceDTO>>(invoicesByContractIdPaged);
        }

        public List<InvoiceDTO> GetInvoicesByDebtorNumber(int debtorNumber)
        {
           // Returns every invoice for the debtor number, with no ordering or paging applied.
           var invoiceList =  Mapper.Map<List<InvoiceDTO>>(invoiceRepository.Search(x => x.DebNumber == debtorNumber).ToList());

            return invoiceList;
        }

        public List<InvoiceDetailDTO> GetInvoiceDetailsByInvoiceId(Guid invoiceId)
        {
            // The unpaged details are ordered by Sortering, but the paged variant below orders by
            // Description, so the two can list the same lines in different orders.
            var invoiceDetailList = Mapper.Map<List<InvoiceDetailDTO>>(invoiceDetailRepository.Search(x => x.InvoiceId == invoiceId).OrderBy(invoiceDetail => invoiceDetail.Sortering).ToList());

            return invoiceDetailList;
        }
        public List<InvoiceDetailDTO> GetInvoiceDetailsByInvoiceIdPaged(Guid invoiceId,int page, int pageSize)
        {
            int skip = (page - 1) * pageSize;

            var invoiceDetailList = Mapper.Map<List<InvoiceDetailDTO>>(invoiceDetailRepository.Search(x => x.InvoiceId == invoiceId).OrderBy(x => x.Description)
                .Skip(skip).Take(pageSize).ToList());

            return invoiceDetailList;
        }


    }
}
