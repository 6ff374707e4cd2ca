/*
 * Holds a contract for a contractee party, with its contract type, payment frequency and method,
 * invoice address and invoice e-mail address, an optional alternate debtor and contact person, and
 * its validity dates. Its contract details, invoices and member benefit actions hang off it as
 * collections that start empty. The display text comes from the contract type's name rather than
 * from any field of the contract itself.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a Contract
    /// </summary>
    [IgnoreInCodeCoverage]
    public class Contract : BaseEntity, ITransientBusinessObject, IMainObject
    {
        /// <summary>
        /// Starting all three collections as empty HashSets lets code add details, invoices and
        /// actions to a new contract without null checks.
        /// </summary>
        public Contract() {
            ContractDetails = new HashSet<ContractDetail>();
            Invoices = new HashSet<Invoice>();
            MemberBenefitActions = new HashSet<MemberBenefitAction>();
        }
    
        public System.Guid Id { get; set; }
        public System.Guid ContracteeId { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public string ExternalId { get; set; }
        public Nullable<System.Guid> InvoiceAddressId { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public System.Guid ContractTypeId { get; set; }
        public System.Guid PaymentFrequencyId { get; set; }
        public System.Guid PaymentMethodId { get; set; }
        public Nullable<System.DateTime> DateInvoiceFrom { get; set; }
        public string ReferenceCode { get; set; }
        public Nullable<System.Guid> ContactPersonId { get; set; }
        /// <summary>
        /// ContactPersonString and InvoiceEmailAddressString are plain fields beside the matching
        /// id fields, and this class does not keep either pair in step.
        /// </summary>
        public string ContactPersonString { get; set; }
        public Nullable<System.Guid> AlternateDebtorId { get; set; }
        public Nullable<System.Guid> InvoiceEmailAddressId { get; set; }
        public string InvoiceEmailAddressString { get; set; }
        public Nullable<System.DateTime> UpdatedOn { get; set; }
        public string UpdatedById { get; set; }
    
    
        public virtual Address InvoiceAddress { get; set; }
        public virtual Address InvoiceEmailAddress { get; set; }
        public virtual Party AlternateDebtor { get; set; }
        public virtual Employee ContactPerson { get; set; }
        public virtual ICollection<ContractDetail> ContractDetails { get; set; }
        public virtual Party Contractee { get; set; }
        public virtual ContractType ContractType { get; set; }
        public virtual ICollection<Invoice> Invoices { get; set; }
        public virtual ICollection<MemberBenefitAction> MemberBenefitActions { get; set; }
    
        /// <summary>
        /// Gets a displayable string for this contract
        /// </summary>
        /// <returns>Contract type name, else default to object.ToString()</returns>
        public override string ToString()
        {
            // This needs the ContractType reference itself; a contract with only ContractTypeId
            // set falls back to the base class text. When ContractType is set, its Name is
            // returned even if that Name is null or empty.
            if (this.ContractType != null)
            {
                return this.ContractType.Name;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
