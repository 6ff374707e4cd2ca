/*
 * Builds a sample EmployeeDTO for Swashbuckle that links person, organization and role ids and
 * fills invoice and postal addresses, phone, fax, cell number and email.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class EmployeeDTOExample : IExamplesProvider
    {
        /// <summary>
        /// Each call builds a new object; StartDate uses DateTime.Today, so it has no time part and
        /// moves with the current day.
        /// </summary>
        public object GetExamples()
        {
            // Image is an empty byte array rather than null, which Newtonsoft writes as an empty
            // base64 string. PhysicalAddressDTO serves both addresses and PhoneNumberDTO all three
            // numbers, each with its own DerivedAddressType; only the invoice address sets
            // OrganizationName and Attn. The cell number leaves AreaCode unset and carries the
            // whole number in Number, while phone and fax split it. The name and internal address
            // fields are empty strings, not null.
            return new EmployeeDTO
            {
                PersonId = Guid.Empty,
                OrganizationId = Guid.Empty,
                RoleId = Guid.Empty,
                Function = "Example employee",
                IsDefault = true, 
                InternalAddress = "",
                OrganizationName = "",
                PersonName = "",
                DepartmentName = "",
                Number = 1234,
                Image = new byte[0],
                InvoiceAddress = new PhysicalAddressDTO()
                {
                    StreetName = "Examplestreet",
                    Number = "1337",
                    Country = "Netherlands",
                    Place = "Imaginary", 
                    PostalCode = "1234AB", 
                    OrganizationName = "Test organization",
                    Attn = "Attn test organization",
                    DerivedAddressType = "Factuuradres"
                },
                PostalAddress = new PhysicalAddressDTO()
                {
                    StreetName = "Examplestreet",
                    Number = "1339",
                    Country = "Netherlands",
                    Place = "Imaginary", 
                    PostalCode = "1234AB", 
                    DerivedAddressType = "Postadres"
                },
                PhoneNumber = new PhoneNumberDTO()
                {
                    CountryCode = "0031",
                    AreaCode = "123",
                    Number = "1234567",
                    DerivedAddressType = "Telefoon"
                },
                FaxNumber = new PhoneNumberDTO()
                {
                    CountryCode = "0031",
                    AreaCode = "123",
                    Number = "1234567", 
                    DerivedAddressType = "Fax"
                },
                CellNumber = new PhoneNumberDTO()
                {
                    CountryCode = "0031", 
                    Number = "0612345678", 
                    DerivedAddressType = "Mobiel"
                },
                EmailAddress = new DigitalAddressDTO()
                {
                    Address = "test@organization.org",
                    DerivedAddressType = "E-mail"
                },
                StartDate = DateTime.Today
            };
        }
    }
}
