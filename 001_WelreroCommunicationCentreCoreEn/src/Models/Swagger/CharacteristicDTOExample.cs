/*
 * Swagger example provider returning a sample CharacteristicDTO with an empty Guid and descriptive
 * Dutch text in each string field.
 */
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    public class CharacteristicDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // A new object is built on every call.
            return new CharacteristicDTO
            {
                BusinessObjectId = System.Guid.Empty,
                BusinessObjectType = "Naam van de entiteit",
                DefinitionName = "Naam van de kenmerkdefinitie",
                Value = "Ingevulde waarde voor het kenmerk",
            };
        }
    }
}
