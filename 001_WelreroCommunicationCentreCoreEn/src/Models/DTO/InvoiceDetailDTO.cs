/*
 * One invoice line with its value, VAT code, discount, booking codes and period. It can optionally
 * be tied to a contract detail or a billing exception.
 */
using System;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// Uses reference tracking like InvoiceDTO. Because the invoice does not serialize its details,
    /// a detail's Invoice property is the only JSON path between the two.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class InvoiceDetailDTO : BusinessObjectDTO
    {
        public Guid? InvoiceId { get; set; }
        public Guid? OrderDetail { get; set; }
        public string ExternalId { get; set; }
        public decimal? Value { get; set; }
        public decimal? VATcode { get; set; }
        public string Description { get; set; }
        public string LedgerAccount { get; set; }
        public string CostCenter { get; set; }
        public string CostCarrier { get; set; }
        public decimal? Discount { get; set; }
        public string PartyName { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string ReferenceCode { get; set; }
        public int? Sortering { get; set; }
        public decimal? AmountVATHigh { get; set; }
        public decimal? AmountVATLow { get; set; }
        public string ProjectCode { get; set; }
        public Guid? ContractDetailId { get; set; }
        public Guid? BillingExceptionId { get; set; }
        /// <summary>
        /// IsCredited is non-nullable, so a line that never set it reads as false.
        /// </summary>
        public bool IsCredited { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public virtual ContractDetailDTO ContractDetail { get; set; }
        public virtual InvoiceDTO Invoice { get; set; }
    }
}
