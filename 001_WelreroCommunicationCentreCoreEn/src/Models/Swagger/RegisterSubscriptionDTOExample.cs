/*
 * Supplies a sample RegisterSubscriptionDTO for Swashbuckle with only ids and a start date set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class RegisterSubscriptionDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // Id comes from Guid.NewGuid, so every call yields a different id, unlike the fixed
            // contract, receiver and register ids.
            return new RegisterSubscriptionDTO
            {
                Id = Guid.NewGuid(),
                ContractId = Guid.Empty,
                ReceiverId = Guid.Empty,
                RegisterId = Guid.Empty,
                StartDate = DateTime.Today
            };
        }
    }
}
