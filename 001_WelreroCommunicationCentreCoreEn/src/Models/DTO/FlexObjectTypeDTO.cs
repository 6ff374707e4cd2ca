/*
 * Describes a named type of flex object, with an optional image type and the flex objects that
 * belong to it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class FlexObjectTypeDTO : BusinessObjectDTO
    {
        public string Name { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum by its name; DefaultValue does not set the property,
        /// which starts as null.
        /// </summary>
        [EnumDataType(typeof(ImageType))]
        [DefaultValue(Enums.ImageType.None)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ImageType? ImageType { get; set; }
        public virtual ICollection<FlexObjectDTO> FlexObject { get; set; }
    }
}
