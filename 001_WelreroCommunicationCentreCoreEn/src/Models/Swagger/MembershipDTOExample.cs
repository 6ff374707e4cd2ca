/*
 * Swagger example provider returning a sample MembershipDTO with empty receiver and contract ids,
 * a fixed description and external id, and today's date at midnight as StartDate.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class MembershipDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            return new MembershipDTO
            {
                ReceiverId = Guid.Empty,
                ContractId = Guid.Empty,
                Description = "Test Membership",
                ExternalId = "00000",
                StartDate = DateTime.Today
            };
        }
    }
}
