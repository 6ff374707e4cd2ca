/*
 * One line of a contract: a receiver with tariff, department, registration and sign-out data, plus
 * its characteristic values. It is the base of the membership and shop-order DTOs. The inherited
 * IsCurrent uses StartDate and EndDate only, so RegistrationDate and SignoutDate do not affect it.
 * There is no Name, so the inherited ToString returns the Id.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class ContractDetailDTO : BusinessObjectDTO, ITransientBusinessObject, ICharacteristicValueDTOHolder, IMainObject
    {
        public Guid ContractId { get; set; }

        public Guid ReceiverId { get; set; }

        public Guid? CalculatedTariffGroupId { get; set; }

        public Guid? ContractPartyId { get; set; }

        public Guid? DepartmentId { get; set; }

        public Guid? MailAddressId { get; set; }

        public Guid? ManualTariffGroupId { get; set; }

        public Guid? ReasonRegistrationId { get; set; }

        public Guid? ReasonSignoutId { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public DateTime? SignoutDate { get; set; }

        public string Description { get; set; }

        public string ExternalId { get; set; }

        public string Number { get; set; }

        public string ReferenceCode { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// There is no constructor, so both collections start as null and must be created before
        /// items are added. Both are excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<CharacteristicValueDTO> CharacteristicValues { get; set; }

        /// <summary>
        /// Serialized, unlike ContractDTO.ContractDetails, which gives the detail-to-contract
        /// direction.
        /// </summary>
        public virtual ContractDTO Contract { get; set; }

        [JsonIgnore]
        public virtual ICollection<AdministrationDTO> Administrations { get; set; }

        [DisplayName("Bijgewerkt op")]
        public DateTime? UpdatedOn { get; set; }
        [DisplayName("Bijgewerkt door")]
        public string UpdatedById { get; set; }
    }
}
