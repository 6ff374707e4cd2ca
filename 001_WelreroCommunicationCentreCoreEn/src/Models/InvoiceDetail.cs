/*
 * One line of an invoice, linked by a nullable InvoiceId and optionally to a contract detail. It
 * holds the line's value, VAT code and amounts, booking codes and a credited flag, and implements
 * no interface beyond what BaseEntity brings.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;

    public partial class InvoiceDetail : BaseEntity
    {
        public System.Guid Id { get; set; }
        public Nullable<System.Guid> InvoiceId { get; set; }
        /// <summary>
        /// OrderDetail is a nullable Guid with no navigation property here.
        /// </summary>
        public Nullable<System.Guid> OrderDetail { get; set; }
        public string ExternalId { get; set; }
        public Nullable<decimal> Value { get; set; }
        public Nullable<decimal> VATcode { get; set; }
        public string Description { get; set; }
        public string LedgerAccount { get; set; }
        public string CostCenter { get; set; }
        public string CostCarrier { get; set; }
        public Nullable<decimal> Discount { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public string PartyName { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string ReferenceCode { get; set; }
        /// <summary>
        /// Sortering is nullable, so code that orders lines by it sees null for lines where it is
        /// unset.
        /// </summary>
        public Nullable<int> Sortering { get; set; }
        public Nullable<decimal> AmountVATHigh { get; set; }
        public Nullable<decimal> AmountVATLow { get; set; }
        public string ProjectCode { get; set; }
        public Nullable<Guid> ContractDetailId { get; set; }
        public Nullable<Guid> BillingExceptionId { get; set; }
        /// <summary>
        /// IsCredited is a non-nullable bool and so defaults to false on a new line.
        /// </summary>
        public bool IsCredited { get; set; }

        public virtual ContractDetail ContractDetail { get; set; }
        public virtual Invoice Invoice { get; set; }
    }
}
