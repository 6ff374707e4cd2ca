/*
 * List row for organizations with flat fields, audit stamps and the party it came from.
 * FinancialStatus is plain text here, not the enum that OrganizationDTO uses.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class OrganizationPagedDTO : IAlphanumericIdentifiers
    {

        public Guid Id { get; set; }
        public string ExternalId { get; set; }
        public int? Number { get; set; }
        /// <summary>
        /// The raw bytes stay out of JSON, and clients get the picture through ImageBase64. That
        /// field has to be filled from Image before serializing, since nothing here links the two.
        /// </summary>
        [JsonIgnore]
        public byte[] Image { get; set; }
        public string ImageBase64 { get; set; }
        public string Name { get; set; }
        public string FormalName { get; set; }
        public string FinancialStatus { get; set; }
        public string ChamberOfCommerceNumber { get; set; }
        public string VatNumber { get; set; }
        public string SortName { get; set; }
        public string Keywords { get; set; }
        public string EstablishmentChamberOfCommerceNumber { get; set; }
        [DataType(DataType.EmailAddress)]
        public string EmailAddress { get; set; }
        [DataType(DataType.EmailAddress)]
        public string InvoiceEmailAddress { get; set; }
        [DisplayName(@"Gemaakt door")]
        public string CreatedById { get; set; }

        [DisplayName(@"Gewijzigd door")]
        public string ModifiedById { get; set; }

        [DisplayName(@"Gemaakt op")]
        public DateTime CreatedOn { get; set; }

        [DisplayName(@"Laatst gewijzigd op")]
        public DateTime LastModifiedOn { get; set; }

        [DisplayName(@"Bijgewerkt op")]
        public DateTime? UpdatedOn { get; set; }

        [DisplayName(@"Bijgewerkt door")]
        public string UpdatedById { get; set; }

        /// <summary>
        /// Ignored in JSON, so the full party stays on the server while the row's own fields are
        /// sent.
        /// </summary>
        [JsonIgnore]
        public PartyDTO Party { get; set; }
    }
}
