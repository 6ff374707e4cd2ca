/*
 * A postal address with street, number, annex, postal code, place, country, recipient lines and
 * coordinates. ToString joins these into one display line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PhysicalAddressDTO : AddressDTO
    {
        private string _city;

        [DisplayName("Extra adresregel")]
        public string AdditionalAddressRow { get; set; }

        [DisplayName("Straatnaam")]
        public string StreetName { get; set; }

        /// <summary>
        /// Range with int bounds makes validation treat the text as an integer of at least 1.
        /// </summary>
        [DisplayName("Huisnummer")]
        [Range(1, int.MaxValue)]
        public string Number { get; set; }

        [DisplayName("Toevoeging")]
        public string Annex { get; set; }

        [DisplayName("Postcode")]
        public string PostalCode { get; set; }

        /// <summary>
        /// Place and City share the _city field, so setting one changes both. For example, setting
        /// City to "X" makes Place return "X".
        /// </summary>
        [DisplayName("Plaats")]
        public string Place
        {
            get { return _city; }
            set { _city = value; }
        }

        [DisplayName("Plaats")]
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        [DisplayName("Land")]
        public string Country { get; set; }

        [DisplayName("Organisatienaam")]
        public string OrganizationName { get; set; }

        [DisplayName("Ter attentie van")]
        public string Attn { get; set; }

        public List<string> RequiredFields { get; set; }

        [JsonIgnore]
        public Guid PartyId { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        /// <summary>
        /// Builds "street numberannex, postal  place" with two spaces before the place and appends
        /// ", country" when Country is set. For example, "Main", "12", "B", "1000" and "Town" give
        /// "Main 12B, 1000  Town". If both street and place parts are blank, the result is null
        /// even when a country is set.
        /// </summary>
        public override string ToString()
        {
            string street = null;
            string locationName = string.Format("{0} {1}{2}", StreetName, Number, Annex);
            string place = string.Format("{0}  {1}", PostalCode, Place);
            if (locationName.Trim() != "" || place.Trim() != "")
            {
                street = string.Format("{0}, {1}", locationName, place);
                if (!string.IsNullOrEmpty(Country))
                    street += ", " + Country;
            }
            return street;
        }
    }
}
