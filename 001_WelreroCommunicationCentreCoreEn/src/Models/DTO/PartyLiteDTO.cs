/*
 * Lightweight party for lists and memberships. It holds identifiers, audit stamps, an image, and
 * the usual postal addresses, phone numbers and online addresses, without the type-specific fields
 * of the full party DTOs.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Web;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PartyLiteDTO : BusinessObjectDTO, ITransientBusinessObject, IBusinessObject, IAlphanumericIdentifiers, IMainObject
    {
        /// <summary>
        /// MemberId is an alias for the inherited Id, so both read and write one value.
        /// </summary>
        public Guid MemberId
        {
            get => Id;
            set => Id = value;
        }

        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        [DisplayName(@"Extern id")]
        public string ExternalId { get; set; }

        [DisplayName(@"Party nummer")]
        public int? Number { get; set; }

        [JsonIgnore]
        public byte[] Image { get; set; }

        /// <summary>
        /// The image bytes are JsonIgnored. ImageBase64 carries the picture in JSON, and ImageFile
        /// receives an upload from a posted form; none of the three is filled from the others here.
        /// </summary>
        public string ImageBase64 { get; set; }
        public HttpPostedFileBase ImageFile { get; set; }
        public string ObjectName { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Newtonsoft calls ShouldSerializeId before writing Id, so Id is written only when
        /// SerializeGuid is true. SerializeGuid defaults to false and is itself ignored, so Id is
        /// left out by default, though MemberId still writes the same value.
        /// </summary>
        public bool ShouldSerializeId() => SerializeGuid;

        [JsonIgnore]
        public bool SerializeGuid { get; set; }
        public int ExternalSupplierId { get; set; }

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

        public PhysicalAddressDTO VisitingAddress { get; set; }
        public PhysicalAddressDTO PostalAddress { get; set; }
        public PhysicalAddressDTO InvoiceAddress { get; set; }

        public PhoneNumberDTO PhoneNumber { get; set; }
        public PhoneNumberDTO FaxNumber { get; set; }
        public PhoneNumberDTO CellNumber { get; set; }

        public virtual DigitalAddressDTO EmailAddress { get; set; }

        public DigitalAddressDTO Facebook { get; set; }
        public DigitalAddressDTO LinkedIn { get; set; }
        public DigitalAddressDTO Instagram { get; set; }
        public DigitalAddressDTO Twitter { get; set; }
        public DigitalAddressDTO Website { get; set; }

    }
}
