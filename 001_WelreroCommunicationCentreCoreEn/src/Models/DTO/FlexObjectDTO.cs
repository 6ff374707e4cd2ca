/*
 * Two shapes of a flex object: a flat one with text fields for lists and the full business object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]
    public class FlexObjectPagedDTO
    {
        public string AvailableFrom { get; set; }
        public string AvailableUntil { get; set; }
        public List<string> EmployableIn { get; set; }
        public string PublicationState { get; set; }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FlexObjectTypeName { get; set; }
        public IEnumerable<Guid> OrganizationIds { get; set; }
        public List<ClassificationDTO> FlexObjectClassifications { get; set; }
        public List<CharacteristicValueDTO> FlexObjectCharacteristicValues { get; set; }
    }

    /// <summary>
    /// Name is required through data-annotation validation. Classifications, characteristic values
    /// and parties are excluded from JSON. Type and images are serialized. With no constructor,
    /// every collection starts as null.
    /// </summary>
    public class FlexObjectDTO : BusinessObjectDTO, IClassificationDTOHolder, ICharacteristicValueDTOHolder
    {
        public Guid FlexObjectTypeId { get; set; }

        [Required(ErrorMessage = "Titel is verplicht.")]
        public string Name { get; set; }

        [JsonIgnore]
        public virtual ICollection<ClassificationDTO> Classifications { get; set; }

        [JsonIgnore]
        public virtual ICollection<CharacteristicValueDTO> CharacteristicValues { get; set; }

        public virtual FlexObjectTypeDTO FlexObjectType { get; set; }

        [JsonIgnore]
        public virtual ICollection<PartyDTO> Parties { get; set; }

        public virtual List<ImageDTO> Images { get; set; }
    }
}
