/*
 * Stores one invoice as a flat record: the debtor name and five address lines, amounts split by
 * VAT band, and ledger, cost centre, cost carrier and project codes for the basic and discount
 * parts. It also holds sending dates and payment API fields. Each invoice must belong to an
 * administration, may belong to a contract, and holds its detail lines and distribution list
 * members. The class computes nothing, and every figure is stored as it is set.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;


    public partial class Invoice : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// Date and Number are nullable, so an invoice can exist before it is dated or numbered.
        /// </summary>
        public Nullable<System.DateTime> Date { get; set; }
        public Nullable<int> Number { get; set; }
        public Nullable<System.Guid> ContractId { get; set; }
        /// <summary>
        /// AdministrationId is a plain Guid and so always has a value, unlike the nullable
        /// ContractId above.
        /// </summary>
        public System.Guid AdministrationId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public string InvoiceState { get; set; }
        /// <summary>
        /// DebNumber and Year are stored as nullable decimals, not ints, so callers that read them
        /// as whole numbers must convert them.
        /// </summary>
        public Nullable<decimal> DebNumber { get; set; }
        public Nullable<decimal> Year { get; set; }
        public Nullable<System.DateTime> PaymentDate { get; set; }
        public Nullable<System.DateTime> DueDate { get; set; }
        public string NameDebtor { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string AddressLine5 { get; set; }
        /// <summary>
        /// Amount and the VAT and excl. amounts below are independent nullable fields. None is
        /// derived from another here, so the code that fills them must keep them consistent.
        /// </summary>
        public Nullable<decimal> Amount { get; set; }
        public Nullable<decimal> AmountVATHigh { get; set; }
        public Nullable<decimal> AmountVATLow { get; set; }
        public string AdministrationName { get; set; }
        public Nullable<decimal> AdministrationNumber { get; set; }
        public string BankAccount { get; set; }
        public string PaymentFeature { get; set; }
        /// <summary>
        /// Debit and DebitDone are strings, not booleans, so their values are whatever text the
        /// writer stores.
        /// </summary>
        public string Debit { get; set; }
        public string DebitDone { get; set; }
        public string SendState { get; set; }
        public Nullable<decimal> AmountPayed { get; set; }
        public Nullable<decimal> NumberRecollections { get; set; }
        public Nullable<decimal> DiscountValue { get; set; }
        public Nullable<decimal> BasicValue { get; set; }
        public Nullable<decimal> MinimumValue { get; set; }
        public Nullable<decimal> MaximumValue { get; set; }
        public Nullable<decimal> Period { get; set; }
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
        public Nullable<decimal> AmountExclLow { get; set; }
        public Nullable<decimal> AmountExclHigh { get; set; }
        public Nullable<decimal> AmountExclZero { get; set; }
        public string ContractType { get; set; }
        /// <summary>
        /// OriginalInvoice is a nullable int like Number, not a Guid like Id.
        /// </summary>
        public Nullable<int> OriginalInvoice { get; set; }
        public string IncassoText { get; set; }
        public string Incasso { get; set; }
        public string VatNumber { get; set; }
        public string ProjectCodeBasic { get; set; }
        public string ProjectCodeDiscount { get; set; }
        /// <summary>
        /// SentOn and CopySentOn are separate nullable timestamps that stay null until set.
        /// </summary>
        public Nullable<System.DateTime> SentOn { get; set; }
        public Nullable<System.DateTime> CopySentOn { get; set; }
        public string PDFUrl { get; set; }
        public string Text4 { get; set; }
        /// <summary>
        /// The payment API fields are plain strings with no parsing or validation here.
        /// </summary>
        public string PaymentApiExternalId { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentApiResponse { get; set; }
        public string PaymentApiTransactionKey { get; set; }

        public virtual Administration Administration { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual ICollection<InvoiceDetail> InvoiceDetails { get; set; }
        public virtual ICollection<DistributionListMember> DistributionListMembers { get; set; }

        /// <summary>
        /// Both child collections start as empty HashSets, so detail lines and members can be added
        /// to a new invoice at once.
        /// </summary>
        public Invoice()
        {
            this.InvoiceDetails = new HashSet<InvoiceDetail>();
            this.DistributionListMembers = new HashSet<DistributionListMember>();
        }
    }
}
