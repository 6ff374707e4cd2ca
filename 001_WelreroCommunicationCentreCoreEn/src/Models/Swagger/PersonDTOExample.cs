/*
 * Builds a sample PersonDTO for Swashbuckle covering name parts, titles, gender, birth details,
 * financial status, postal and invoice addresses, phone, fax and cell numbers, email, a website
 * and social-network accounts, plus audit fields and a start date.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class PersonDTOExample : IExamplesProvider
    {
        /// <summary>
        /// Each call builds a new object: CreatedOn and LastModifiedOn read the clock with the time
        /// of day, StartDate is DateTime.Today at midnight, and BirthDate is a fixed value.
        /// </summary>
        public object GetExamples()
        {
            // The surname is split into SurnamePrefix and Surname, with BirthNamePrefix and
            // SuffixTitles as empty strings rather than null. Both addresses hold a single space
            // in AdditionalAddressRow and an empty StreetName next to a filled Number and Annex;
            // only the invoice address sets OrganizationName and Attn. As in EmployeeDTOExample,
            // the cell number omits AreaCode while phone and fax set it. The website and each
            // social-network account are separate DigitalAddressDTO instances, each with its own
            // DerivedAddressType. UserId holds the same string as EmailAddress.Address. Image is
            // null, unlike EmployeeDTOExample's empty byte array.
            return new PersonDTO()
            {
                Gender = Gender.Male,
                FinancialStatus = FinancialStatus.None,
                BirthDate = new DateTime(1985, 1, 3),
                BirthName = "name",
                BirthNamePrefix = "",
                PostalAddress = new PhysicalAddressDTO
                {
                    AdditionalAddressRow = " ",
                    StreetName = "",
                    Number = "12",
                    Annex = "B",
                    PostalCode = "1234AX",
                    Place = "Sittard",
                    Country = "Nederland",
                    DerivedAddressType = "Postadres"
                },
                InvoiceAddress = new PhysicalAddressDTO()
                {
                    AdditionalAddressRow = " ",
                    StreetName = "",
                    Number = "12",
                    Annex = "B",
                    PostalCode = "1234AX",
                    Place = "Sittard",
                    Country = "Nederland",
                    OrganizationName = "Welrero",
                    Attn = "t.a.v. de heer Voorbeeld",
                    DerivedAddressType = "Factuuradres"
                },
                PhoneNumber = new PhoneNumberDTO
                {
                    CountryCode = "0031",
                    AreaCode = "123",
                    Number = "1234567",
                    DerivedAddressType = "Telefoon"
                },
                FaxNumber = new PhoneNumberDTO
                {
                    CountryCode = "0031",
                    AreaCode = "123",
                    Number = "1234567",
                    DerivedAddressType = "Fax"
                },
                CellNumber = new PhoneNumberDTO
                {
                    CountryCode = "0031",
                    Number = "0612345678",
                    DerivedAddressType = "Mobiel"
                },
                EmailAddress = new DigitalAddressDTO
                {
                    Address = "test@person.org",
                    DerivedAddressType = "E-mail"
                },
                Website = new DigitalAddressDTO
                {
                    Address = "www.website.nl",
                    DerivedAddressType = "Website"
                },
                LinkedIn = new DigitalAddressDTO
                {
                    Address = "www.linkedin.com/pub/bedrijfsnaam",
                    DerivedAddressType = "LinkedIn"
                },
                Facebook = new DigitalAddressDTO
                {
                    Address = "facebook.com/facebookpagina",
                    DerivedAddressType = "Facebook"
                },
                Twitter = new DigitalAddressDTO
                {
                    Address = "@Twitteraccount",
                    DerivedAddressType = "Twitter"
                },
                Instagram = new DigitalAddressDTO
                {
                    Address = "Instagramaccount",
                    DerivedAddressType = "Instagram"
                },
                UserId = "test@person.org",
                Surname = "Voorbeeld",
                SurnamePrefix = "van",
                FirstName = "Piet",
                Initials = "P",
                PrefixTitles = "Dr.",
                SuffixTitles = "",
                Image = null,
                Number = 1234,
                ExternalId = "0000",
                CreatedById = "Swagger",
                ModifiedById = "Swagger",
                CreatedOn = DateTime.Now,
                LastModifiedOn = DateTime.Now,
                StartDate = DateTime.Today
            };
        }
    }
}
