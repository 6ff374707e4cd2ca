/*
 * Carries a product between layers as a plain data object. Nullable ids link it to its category,
 * ledger account, cost center, tariff table and other records, and scalar fields describe the
 * product itself. Its enum settings travel as member names in JSON. It has no logic beyond
 * starting with an empty document list, so checks come only from the Required and EnumDataType
 * attributes when a caller runs DataAnnotations validation.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;

    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    public class ProductDTO : BusinessObjectDTO, ITransientBusinessObject, IBusinessObject, IAlphanumericIdentifiers, IAdministrationDTOHolder, IMainObject
    {
        public ProductDTO()
        {
            // Starts as an empty list so callers can add documents without a null check; assigning
            // null later still leaves it null.
            Documents = new List<DocumentDTO>();
        }

        /// <summary>
        /// Each linked id is nullable, and null means no link was set; Guid.Empty would be a
        /// separate, non-null value.
        /// </summary>
        public Guid? ProductCategoryId { get; set; }

        public Guid? LedgerAccountId { get; set; }

        public Guid? CostCenterId { get; set; }

        public Guid? CostCarrierId { get; set; }

        public Guid? VatCodeId { get; set; }

        public Guid? TariffTableId { get; set; }
        
        public Guid? ProjectCodeId { get; set; }

        public Guid? DefaultContractTypeId { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int? Number { get; set; }

        /// <summary>
        /// Under default attribute settings, Required fails validation for a null, empty or
        /// whitespace-only name.
        /// </summary>
        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string InvoiceDescription { get; set; }

        public string ExternalId { get; set; }

        public int? NextContractDetailNumber { get; set; }

        public string ShortName { get; set; }

        public bool MultiProduct { get; set; }
        
        public string RelationType { get; set; }
        
        public string InvoiceDescriptionEntrance { get; set; }

        public string InvoiceExplanation { get; set; }

        public bool AllowAttachments { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not assign the property, which starts as null.
        /// EnumDataType lets null pass and rejects numbers that match no member of the enum. The
        /// same holds for the five enum settings below.
        /// </summary>
        [EnumDataType(typeof(AttachmentUse))]
        [DefaultValue(Enums.AttachmentUse.No)]
        [JsonConverter(typeof(StringEnumConverter))]
        public AttachmentUse? AttachmentUse { get; set; }

        [EnumDataType(typeof(ProductNumberAssignment))]
        [DefaultValue(ProductNumberAssignment.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductNumberAssignment? NumberAssignment { get; set; }

        [EnumDataType(typeof(ProductAvailability))]
        [DefaultValue(ProductAvailability.Public)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductAvailability? Availability { get; set; }

        [EnumDataType(typeof(OrganizationAllocation))]
        [DefaultValue(Enums.OrganizationAllocation.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public OrganizationAllocation? OrganizationAllocation { get; set; }

        [EnumDataType(typeof(DependantProductType))]
        [DefaultValue(Enums.DependantProductType.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DependantProductType? DependantProductType { get; set; }

        [EnumDataType(typeof(ProductTimeProportion))]
        [DefaultValue(ProductTimeProportion.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductTimeProportion? TimeProportion { get; set; }

        public virtual AdministrationDTO Administration { get; set; }
        public virtual List<DocumentDTO> Documents { get; set; }
        public virtual OrganizationDTO Organization { get; set; }
        public virtual RoleDTO DefaultRole { get; set; }

        /// <summary>
        /// The new modifier hides the base member instead of overriding it, so code holding this
        /// object as BusinessObjectDTO reads and writes a separate base property; UpdatedById works
        /// the same way.
        /// </summary>
        [DisplayName("Bijgewerkt op")]
        new public DateTime? UpdatedOn { get; set; }

        [DisplayName("Bijgewerkt door")]
        new public string UpdatedById { get; set; }

        // Vrije velden
        public object Profile { get; set; }

        // Used for facets
        public string ProductCategoryName { get; set; }
    }
}
