/*
 * Builds a sample OrganizationDTO for Swashbuckle with names, registration numbers, an invoice
 * email string, audit fields, a start date, visiting, invoice and postal addresses, and phone,
 * cell, fax and email entries.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class OrganizationDTOExample : IExamplesProvider
    {
        /// <summary>
        /// Each call builds a new object. Name appends DateTime.Now through string concatenation,
        /// which formats it with the current culture, so the name changes on every call and its
        /// date layout depends on the server's settings; CreatedOn and LastModifiedOn also read the
        /// clock, while StartDate is DateTime.Today.
        /// </summary>
        public object GetExamples()
        {
            // Image, ChamberOfCommerceNumber and VatNumber are null while
            // EstablishmentChamberOfCommerceNumber is set. InvoiceEmailAddress is a plain string
            // here, whereas ContractDTOExample gives its own InvoiceEmailAddress a
            // DigitalAddressDTO. The three addresses share PhysicalAddressDTO and differ by
            // DerivedAddressType; only the invoice address sets OrganizationName and Attn. Country
            // codes here use the plus form, and the cell number has an empty AreaCode with the
            // prefix inside Number.
            return new OrganizationDTO()
            {
                ExternalId = "00000",
                Image = null,
                Name = "Test Organization " + DateTime.Now,
                FormalName = "Text example",
                FinancialStatus = FinancialStatus.None,
                ChamberOfCommerceNumber = null,
                VatNumber = null,
                SortName = "Test sort",
                Keywords = "Example",
                EstablishmentChamberOfCommerceNumber = "12345",
                InvoiceEmailAddress = "invoice@organization.org",
                CreatedById = "Swagger",
                ModifiedById = "Swagger",
                CreatedOn = DateTime.Now,
                LastModifiedOn = DateTime.Now,
                StartDate = DateTime.Today,
                VisitingAddress = new PhysicalAddressDTO()
                {
                    StreetName = "Examplestreet",
                    Number = "1337",
                    Country = "Netherlands",
                    Place = "Imaginary", 
                    PostalCode = "1234AB", 
                    DerivedAddressType = "Bezoekadres"
                },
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
                    CountryCode = "+31",
                    AreaCode = "020",
                    Number = "4567890",
                    DerivedAddressType = "Telefoon"
                },
                CellNumber = new PhoneNumberDTO()
                {
                    Number = "06-4567890",
                    AreaCode = "",
                    CountryCode = "+31",
                    DerivedAddressType = "Mobiel"
                },
                FaxNumber = new PhoneNumberDTO()
                {
                    CountryCode = "+31",
                    AreaCode = "020",
                    Number = "4567891", 
                    DerivedAddressType = "Fax"
                },
                EmailAddress = new DigitalAddressDTO()
                {
                    Address = "test@organization.org",
                    DerivedAddressType = "E-mail"
                }
            };
        }
    }
}
