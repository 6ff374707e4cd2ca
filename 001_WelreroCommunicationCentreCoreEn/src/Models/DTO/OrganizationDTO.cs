/*
 * Organization party with names, registration numbers, financial status, bank account, invoice
 * email address and its purchase orders. Most strings set ConvertEmptyStringToNull false, so MVC
 * binding keeps blanks as empty strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{

    /// <summary>
    /// Reference tracking lets the same organization appear more than once in one graph as a $ref
    /// instead of being written out again.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class OrganizationDTO : PartyDTO
    {
        [DisplayName(@"Naam")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Name { get; set; }

        [DisplayName(@"Formele naam")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string FormalName { get; set; }

        /// <summary>
        /// Nullable enum written by its name; DefaultValue None leaves the property null until it
        /// is set.
        /// </summary>
        [DisplayName(@"Financi&#235;le status")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DefaultValue(Enums.FinancialStatus.None)]
        public FinancialStatus? FinancialStatus { get; set; }

        [DisplayName(@"KVK-nummer")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ChamberOfCommerceNumber { get; set; }

        [DisplayName(@"VAT-nummer")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string VatNumber { get; set; }

        [DisplayName(@"Sort naam")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SortName { get; set; }

        [DisplayName(@"Steekwoorden")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Keywords { get; set; }

        /// <summary>
        /// This field has no DisplayFormat, so MVC binding turns an empty value into null, unlike
        /// the fields around it.
        /// </summary>
        public string EstablishmentChamberOfCommerceNumber { get; set; }

        [DisplayName(@"Rekening")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string IBAN { get; set; }

        [DisplayName(@"Factuur e-mailadres")]
        [DisplayFormat(ConvertEmptyStringToNull = false), DataType(DataType.EmailAddress)]
        public string InvoiceEmailAddress { get; set; }

        /// <summary>
        /// PurchaseOrderDTO.Supplier points back here but is JsonIgnored, so serializing the orders
        /// from this side does not loop back.
        /// </summary>
        public virtual ICollection<PurchaseOrderDTO> PurchaseOrders { get; set; }

    }
}
