/*
 * Base class for the address DTOs: DerivedAddressType goes into JSON as a plain string, while the
 * AddressType object is left out.
 */
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class AddressDTO : BusinessObjectDTO
    {
        public string DerivedAddressType { get; set; }

        [JsonIgnore]
        public AddressType AddressType { get; set; }
    }
}
