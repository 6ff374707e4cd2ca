/*
 * Defines a characteristic: its type, default, grouping, order, choices and an optional definition
 * it depends on. Name is what the inherited ToString returns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class CharacteristicDefinitionDTO : BusinessObjectDTO
    {
        /// <summary>
        /// StringEnumConverter writes the enum as its member name instead of a number; null stays
        /// null.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CharacteristicTypes? CharacteristicType { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET fills it with whatever primitive or token the JSON holds.
        /// </summary>
        public object DefaultValue { get; set; }

        public string IsMandatory { get; set; }

        public string Name { get; set; }

        public int? Order { get; set; }

        /// <summary>
        /// The DefaultValue attribute does not initialise the property; it only informs serializer
        /// default handling.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(GraphicalRepresentation.Default)]
        public GraphicalRepresentation GraphicalRepresentation { get; set; }

        public CharacteristicDefinitionDTO DependantFromCharacteristic { get; set; }
        public CharacteristicGroupDTO CharacteristicGroup { get; set; }
        public IEnumerable<string> Choices { get; set; }
    }
}
