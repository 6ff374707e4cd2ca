/*
 * An e-mail address of a party.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class DigitalAddressDTO : AddressDTO
    {
        /// <summary>
        /// DataType marks the address for e-mail rendering without checking its format.
        /// </summary>
        [DisplayName("E-mailadres")]
        [DataType(DataType.EmailAddress)]
        public string Address { get; set; }

        [JsonIgnore]
        public Guid PartyId { get; set; }

        /// <summary>
        /// Returns the raw Address, which can be null.
        /// </summary>
        public override string ToString()
        {
            return Address;
        }
    }
}
