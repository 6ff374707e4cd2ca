/*
 * Swagger example provider returning a PersonFileDTO with an empty PersonId and the literal text
 * "string" as FolderPath.
 */
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class PersonFileDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            return new PersonFileDTO
            {
                PersonId = System.Guid.Empty,
                FolderPath = "string",
            };
        }
    }
}
