/*
 * A contract between a contractee and the provider, with payment, invoicing and contact references
 * and an optional validity window. Through ITransientBusinessObject, the inherited IsCurrent
 * checks StartDate and EndDate by calendar day. A null EndDate means the contract has no end.
 * There is no Name property, so the inherited ToString returns the Id. IsReference lets Json.NET
 * write repeated references to one contract as $ref.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]
    public class ContractDTO : BusinessObjectDTO, ITransientBusinessObject, IMainObject
    {
        /// <summary>
        /// The details list starts empty so that details can be added without a null check.
        /// </summary>
        public ContractDTO()
        {
            ContractDetails = new List<ContractDetailDTO>();
        }

        public Guid? AlternateDebtorId { get; set; }

        public Guid? ContactPersonId { get; set; }

        /// <summary>
        /// The required keys are non-nullable Guids, so a new instance holds Guid.Empty until they
        /// are set.
        /// </summary>
        public Guid ContracteeId { get; set; }

        public Guid ContractTypeId { get; set; }

        public Guid? InvoiceAddressId { get; set; }

        public Guid? InvoiceEmailAddressId { get; set; }

        public Guid PaymentFrequencyId { get; set; }

        public Guid PaymentMethodId { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string ContactPersonString { get; set; }

        public string Description { get; set; }

        public string ExternalId { get; set; }

        public string ReferenceCode { get; set; }

        /// <summary>
        /// DataType is a display hint and performs no e-mail format check.
        /// </summary>
        [DataType(DataType.EmailAddress)]
        public string InvoiceEmailAddressString { get; set; }

        public virtual PhysicalAddressDTO InvoiceAddress { get; set; }

        public virtual DigitalAddressDTO InvoiceEmailAddress { get; set; }

        public virtual PartyDTO AlternateDebtor { get; set; }

        public virtual EmployeeDTO ContactPerson { get; set; }

        /// <summary>
        /// Details and Contractee are excluded from JSON, but ContractDetailDTO.Contract is not, so
        /// serialization runs from a detail to its contract and not back.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<ContractDetailDTO> ContractDetails { get; set; }

        [JsonIgnore]
        public virtual PartyDTO Contractee { get; set; }

        [DisplayName("Bijgewerkt op")]
        public DateTime? UpdatedOn { get; set; }
        [DisplayName("Bijgewerkt door")]
        public string UpdatedById { get; set; }
    }
}
