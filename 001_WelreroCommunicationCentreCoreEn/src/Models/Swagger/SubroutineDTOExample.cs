/*
 * Supplies a sample SubroutineDTO for Swashbuckle.
 */
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class SubroutineDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // Parameters takes an anonymous object, which the dynamic property accepts; when
            // serialized it becomes a JSON object with Parameter1 and Parameter2 members.
            return new SubroutineDTO()
            {
                Name = "Naam_subroutine",
                Parameters = new
                {
                    Parameter1 = "Waarde parameter 1",
                    Parameter2 = "etc, etc"
                }
            };
        }
    }
}
