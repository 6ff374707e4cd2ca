/*
 * Describes a shop product as a ProductDTO with pricing, publication and subscription fields. It
 * also links to a contact person, manager, supplier, tariff group, inventories and
 * administrations.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class ShopProductDTO : ProductDTO
	{
		public Guid? ContactPersonId { get; set; }
		public Guid? LanguageId { get; set; }

		/// <summary>
		/// ManagerId and TariffGroupId, their navigations, Inventories and Administrations are all
		/// kept out of JSON. ContactPerson and Supplier are serialized together with their ids.
		/// </summary>
		[JsonIgnore]
		public Guid? ManagerId { get; set; }

		public Guid? SupplierId { get; set; }

		[JsonIgnore]
		public Guid? TariffGroupId { get; set; }
		public DateTime? ActionDate { get; set; }
		public string Action { get; set; }
		public string ArticleCode { get; set; }
		public string Author { get; set; }
		public string DeliveryFrequency { get; set; }
		public decimal? DeliveryPeriod { get; set; }

		//Kosten ontwikkeling
		public decimal? DevelopmentCosts { get; set; }
		/// <summary>
		/// Unlike in the party DTOs, Image is not ignored here, so Json.NET writes the bytes as a
		/// base64 string.
		/// </summary>
		public byte[] Image { get; set; }

		//Internationa/Standard/Book/Number
		public decimal? ISBN { get; set; }

		//Internationa/Standard/Serial/Number
		public decimal? ISSN { get; set; }
		public string Kind { get; set; }
		public int? MinimalMonths { get; set; }
		public int ShopOrderDetailsCount { get; set; }
		public int ShopProductNumber { get; set; }
		public string Type { get; set; }

		//Aankoopkosten
		public decimal? PurchaseCosts { get; set; }
		public int? TermOfNotice { get; set; }
		public bool? TermOfNoticeEndOfYear { get; set; }
		public bool? UsesInventory { get; set; }

		public virtual EmployeeDTO ContactPerson { get; set; }

        [JsonIgnore]
        public virtual EmployeeDTO Manager { get; set; }

        public virtual OrganizationDTO Supplier { get; set; }

        [JsonIgnore]
        public virtual ICollection<InventoryDTO> Inventories { get; set; }

        [JsonIgnore]
        public virtual TariffGroupDTO TariffGroup { get; set; }

        [JsonIgnore]
        public virtual ICollection<AdministrationDTO> Administrations { get; set; }
    }
}
