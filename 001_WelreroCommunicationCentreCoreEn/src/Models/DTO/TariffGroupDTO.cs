/*
 * Describes a tariff group by name, abbreviation and target, and nests its administration and
 * tariff table as child objects.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;

    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.Enums;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;


    [IgnoreInCodeCoverage]
    public class TariffGroupDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        public string Name { get; set; }

        public string Abbreviation { get; set; }

        /// <summary>
        /// Serialized as the member name; because it is non-nullable, an absent value becomes the
        /// enum's zero member.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TariffGroupTarget Target { get; set; }

        // Child objects.
        public AdministrationDTO Administration { get; set; }
        public TariffTableDTO TariffTable { get; set; }
    }
}
