/*
 * Describes a contract type tied to one administration, with an external id, audit fields and
 * advance-billing settings.
 */
using System;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]    
    public class ContractTypeDTO : BusinessObjectDTO
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public Guid AdministrationId { get; set; }
        public string CreatedById { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public DateTime LastModifiedOn { get; set; }
        public string ExternalId { get; set; }
		/// <summary>
		/// AdvancePercentage is nullable and set apart from AdvanceBilling, so a percentage can be
		/// absent even when advance billing is on.
		/// </summary>
		public bool AdvanceBilling { get; set; }
        public decimal? AdvancePercentage { get; set; }
		public bool ShowBase { get; set; }
	}
}
