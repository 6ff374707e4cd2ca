/*
 * Describes a tariff table by final flag, name, billing method and target, with enums serialized
 * as member names, and nests its administration.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;

    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.Enums;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using System.ComponentModel;

    [IgnoreInCodeCoverage]
    public class TariffTableDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        public bool IsFinal { get; set; }
        public string Name { get; set; } // De naam van het tarief.

        /// <summary>
        /// DefaultValue does not assign the property. Left unset, it holds the enum's zero member,
        /// which equals Fixed only if Fixed has the value zero; Target works the same way.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(BillingMethod.Fixed)]
        public BillingMethod BillingMethod { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(TariffGroupTarget.Meeting)]
        public TariffGroupTarget Target { get; set; }

        // Child objects.
        public AdministrationDTO Administration { get; set; }
    }
}
