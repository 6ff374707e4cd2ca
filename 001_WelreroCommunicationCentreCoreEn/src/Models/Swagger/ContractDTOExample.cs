/*
 * Supplies a sample ContractDTO for Swashbuckle's examples feature, filled with ids, descriptive
 * text, audit fields, an invoice address, an invoice email address and a start date.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class ContractDTOExample : IExamplesProvider
    {
        /// <summary>
        /// Builds a new object on every call, so CreatedOn and LastModifiedOn take the current
        /// local time including the time of day, while StartDate uses DateTime.Today, which is
        /// midnight of the current day.
        /// </summary>
        public object GetExamples()
        {
            // The nested invoice address and invoice email set only audit fields and
            // DerivedAddressType; their street and address values stay unset.
            return new ContractDTO
            {
                ContracteeId = Guid.Empty,
                ContractTypeId = Guid.Empty,
                PaymentFrequencyId = Guid.Empty,
                PaymentMethodId = Guid.Empty,
                Description = "Test contract",
                ExternalId = "00000",
                CreatedById = "Swagger",
                ModifiedById = "Swagger",
                CreatedOn = DateTime.Now,
                LastModifiedOn = DateTime.Now,
                InvoiceAddress = new PhysicalAddressDTO
                {
                    CreatedById = "Swagger",
                    CreatedOn = DateTime.Now,
                    DerivedAddressType = "Factuuradres"
                },
                InvoiceEmailAddress = new DigitalAddressDTO
                {
                    CreatedById = "Swagger",
                    CreatedOn = DateTime.Now,
                    DerivedAddressType = "E-mail"
                },
                StartDate = DateTime.Today
            };
        }
    }
}
