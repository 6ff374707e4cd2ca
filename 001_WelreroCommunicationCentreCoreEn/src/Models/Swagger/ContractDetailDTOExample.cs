/*
 * Swagger example provider returning a sample ContractDetailDTO for the API documentation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class ContractDetailDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // Id is a fresh Guid and the timestamps use local DateTime.Now on each call, so the
            // example differs between calls. StartDate is today at midnight, and the related ids
            // are Guid.Empty.
            return new ContractDetailDTO
            {
                Id=Guid.NewGuid(),
                ReceiverId = Guid.Empty,
                ContractId = Guid.Empty,
                Description = "Test contract detail",
                ExternalId = "00000",
                CreatedById="Swagger",
                ModifiedById="Swagger",
                CreatedOn=DateTime.Now,
                LastModifiedOn=DateTime.Now,
                StartDate = DateTime.Today
            };
        }
    }
}
