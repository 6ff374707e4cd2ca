/*
 * One selectable value of a characteristic definition. Because it has no Name property, the
 * inherited ToString returns the Id.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class CharacteristicChoiceDefinitionDTO : BusinessObjectDTO
    {
        public int Order { get; set; }

        public int MaximumOccurencesCount { get; set; }

        public string Value { get; set; }

        public CharacteristicDefinitionDTO Definition { get; set; }
    }
}
