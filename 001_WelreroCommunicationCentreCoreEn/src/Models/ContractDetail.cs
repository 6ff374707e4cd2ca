/*
 * Holds one line of a contract: the contract it belongs to, the receiving party, an optional
 * contact party, mail address and department, the registration and signout dates with their
 * reasons, and a manual and a calculated tariff group. Its characteristic values and invoice
 * details are collections that start empty, and its display text is ObjectName.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a ContractDetail
    /// </summary>
    [IgnoreInCodeCoverage]
    public class ContractDetail: BaseEntity, ITransientBusinessObject, ICharacteristicValueHolder, IMainObject
    {
        /// <summary>
        /// Both collections begin empty, so values and invoice details can be added to a new
        /// instance directly; HashSet.Add skips an element that is already present by the element
        /// type's equality.
        /// </summary>
        public ContractDetail() {
            CharacteristicValues = new HashSet<CharacteristicValue>();
            InvoiceDetails = new HashSet<InvoiceDetail>();
        }
    
        public System.Guid Id { get; set; }
        public System.Guid ContractId { get; set; }
        public Guid? MailAddressId { get; set; }
        public System.Guid ReceiverId { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public Nullable<System.DateTime> RegistrationDate { get; set; }
        public Nullable<System.DateTime> SignoutDate { get; set; }
        public string ExternalId { get; set; }
        public Guid? ContactPartyId { get; set; }
        public Guid? ReasonSignoutId { get; set; }
        public Guid? ReasonRegistrationId { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        /// <summary>
        /// ManualTariffGroupId and CalculatedTariffGroupId are stored side by side, and this class
        /// applies no rule for choosing between them.
        /// </summary>
        public Guid? ManualTariffGroupId { get; set; }
        public Guid? CalculatedTariffGroupId { get; set; }
        public string ReferenceCode { get; set; }
        public Guid? DepartmentId { get; set; }
        public string ObjectName { get; set; }
        public string InvoiceDescription { get; set; }
        public string Type { get; set; }
        public string Number { get; set; }
    
        public string InvoiceExplanation { get; set; }
    
        public System.DateTime? UpdatedOn { get; set; }
        public string UpdatedById { get; set; }
    
        public virtual Address MailAddress { get; set; }
        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual Party ContactParty { get; set; }
        public virtual Party Receiver { get; set; }
        public virtual TariffGroup CalculatedTariffGroup { get; set; }
        public virtual TariffGroup ManualTariffGroup { get; set; }
        public virtual ICollection<InvoiceDetail> InvoiceDetails { get; set; }
        public virtual Department Department { get; set; }
        public virtual RegisterSubscription RegisterSubscription { get; set; }
        /// <summary>
        /// Reason and ReasonSignout are two separate references of the same type.
        /// ReasonRegistrationId and ReasonSignoutId are plain fields, and nothing here ties them to
        /// these properties.
        /// </summary>
        public virtual Reason Reason { get; set; }
        public virtual Reason ReasonSignout { get; set; }

        public override string ToString()
        {
            // An empty ObjectName counts as missing, so both an empty and a null ObjectName fall
            // back to the base class text.
            if (!string.IsNullOrEmpty(ObjectName))
            {
                return ObjectName;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
