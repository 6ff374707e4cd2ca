/*
 * Invoice header as exchanged with callers: dates, numbers, debtor name and five address lines,
 * amounts split by VAT rate, booking codes, and sending and payment status. Its administration and
 * optional contract are attached. Detail lines are kept in InvoiceDetails and point back through
 * InvoiceDetailDTO.Invoice.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// IsReference makes Newtonsoft write $id and $ref markers. An invoice met twice in one graph,
    /// for example through a detail's Invoice back-link, is therefore written once and referenced
    /// after that.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class InvoiceDTO : BusinessObjectDTO
    {
        /// <summary>
        /// The constructor fills InvoiceDetails with an empty set, so callers can add lines without
        /// a null check. A HashSet silently drops a line that compares equal to one it already
        /// holds.
        /// </summary>
        public InvoiceDTO() => InvoiceDetails = new HashSet<InvoiceDetailDTO>();

        public DateTime? Date { get; set; }
        public int? Number { get; set; }
        public Guid? ContractId { get; set; }
        /// <summary>
        /// AdministrationId is a plain Guid and so always has a value, while ContractId is
        /// nullable, so an invoice need not belong to a contract.
        /// </summary>
        public Guid AdministrationId { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public string InvoiceState { get; set; }
        public decimal? DebNumber { get; set; }
        public decimal? Year { get; set; }
        public DateTime? PaymentDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string NameDebtor { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string AddressLine5 { get; set; }
        /// <summary>
        /// Every amount is a nullable decimal, so null means "not filled in" rather than zero.
        /// Nothing here computes totals from the detail lines.
        /// </summary>
        public decimal? Amount { get; set; }
        public decimal? AmountVATHigh { get; set; }
        public decimal? AmountVATLow { get; set; }
        public string AdministrationName { get; set; }
        public decimal? AdministrationNumber { get; set; }
        public string BankAccount { get; set; }
        public string PaymentApiExternalId { get; set; }
        public string PaymentFeature { get; set; }
        public string Debit { get; set; }
        public string DebitDone { get; set; }
        public string SendState { get; set; }
        public decimal? AmountPayed { get; set; }
        public decimal? NumberRecollections { get; set; }
        public decimal? DiscountValue { get; set; }
        public decimal? BasicValue { get; set; }
        public decimal? MinimumValue { get; set; }
        public decimal? MaximumValue { get; set; }
        public decimal? Period { get; set; }
        public string ProductType { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string LedgerAccountBasic { get; set; }
        public string CostCenterBasic { get; set; }
        public string CostCarrierBasic { get; set; }
        public string LedgerAccountDiscount { get; set; }
        public string CostCenterDiscount { get; set; }
        public string CostCarrierDiscount { get; set; }
        public string MaximumValueDescription { get; set; }
        public string DiscountValueDescription { get; set; }
        public string ReferenceCode { get; set; }
        public decimal? AmountExclLow { get; set; }
        public decimal? AmountExclHigh { get; set; }
        public decimal? AmountExclZero { get; set; }
        public string ContractType { get; set; }
        public int? OriginalInvoice { get; set; }
        public string IncassoText { get; set; }
        public string Incasso { get; set; }
        public string VatNumber { get; set; }
        public string ProjectCodeBasic { get; set; }
        public string ProjectCodeDiscount { get; set; }
        public DateTime? SentOn { get; set; }
        public DateTime? CopySentOn { get; set; }
        public string PDFUrl { get; set; }
        public string Text4 { get; set; }
        public string PaymentMethod { get; set; }

        /// <summary>
        /// Details are left out of JSON. A deserialized invoice keeps the empty set from the
        /// constructor, so its lines must be sent or loaded separately.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<InvoiceDetailDTO> InvoiceDetails { get; set; }

        public virtual AdministrationDTO Administration { get; set; }

        public virtual ContractDTO Contract { get; set; }
    }
}
