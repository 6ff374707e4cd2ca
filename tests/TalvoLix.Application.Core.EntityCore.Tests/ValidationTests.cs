/*
 * Runs the DataAnnotations validators of the DTOs, with Dutch phone number rules per address type
 * and format rules for the social media addresses of a person. Each case validates one object and
 * compares the error messages with their member names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    public class ValidationTests
    {
        private static List<ValidationResult> Validate(object dto)
        {
            var results = new List<ValidationResult>();
            // true makes the Validator check every property attribute, not only Required. The
            // failures are collected in results, so the boolean return value is not needed.
            Validator.TryValidateObject(dto, new ValidationContext(dto), results, true);
            return results;
        }

        /// <summary>
        /// expected is the one error as message|member, or null for none. The lengths count area
        /// code and subscriber number together: 030 plus 1234567 makes ten digits and passes, while
        /// 0301 plus 1234567 makes eleven and fails. Country code 32 passes with one-digit parts,
        /// so these length rules do not hold for it.
        /// </summary>
        [Theory]
        [InlineData("Telefoon", "31", "030", "1234567", null)]
        [InlineData("Telefoon", "32", "1", "1", null)]
        [InlineData("Telefoon", null, null, null, null)]
        [InlineData("Telefoon", null, "30", "1234567", "Invalid Area Code|InvalidAddress_AreaCode")]
        [InlineData("Telefoon", null, "030", "12345", "Invalid Subscriber Number|InvalidAddress_Number")]
        [InlineData("Telefoon", null, "0301", "1234567", "Landline Invalid length|InvalidAddress_Number")]
        [InlineData("Fax", null, "0301", "1234567", "Fax Number Invalid length|InvalidAddress_Number")]
        [InlineData("Mobiel", null, null, "061234567", "Cell Number Invalid length|InvalidAddress_Number")]
        [InlineData("Mobiel", null, null, "0612345678", null)]
        public void ChecksDutchPhoneNumbers(string type, string countryCode, string areaCode, string number, string expected)
        {
            var phoneNumber = new PhoneNumberDTO(type) { CountryCode = countryCode, AreaCode = areaCode, Number = number };

            List<ValidationResult> results = Validate(phoneNumber);

            // SingleOrDefault gives null without errors and throws on more than one, so each row
            // allows at most one failure.
            Assert.Equal(expected, results.Select(r => r.ErrorMessage + "|" + string.Join(",", r.MemberNames)).SingleOrDefault());
        }

        [Fact]
        public void ChecksTheSocialMediaAddressesOfAParty()
        {
            var person = new PersonDTO
            {
                Facebook = new DigitalAddressDTO { Address = "https://www.facebook.com/profile.php?id=123" },
                LinkedIn = new DigitalAddressDTO { Address = "https://nl.linkedin.com/in/pjansen" },
                Twitter = new DigitalAddressDTO { Address = "@pjansen" }
            };
            // A profile link, a regional LinkedIn address and an @ handle all pass.
            Assert.Empty(Validate(person));

            person.Facebook.Address = "https://www.example.org/pjansen";
            person.LinkedIn.Address = "https://www.linkedin.com/pjansen";
            person.Twitter.Address = "!";

            // Sorted, so the order in which the validators run does not matter to the check.
            Assert.Equal(new[] { "InvalidAddress_Facebook:Invalid Facebook Page Address", "InvalidAddress_LinkedIn:Invalid LindkedIn Page Address", "InvalidAddress_Twitter:Invalid Twitter URL" },
                Validate(person).Select(r => r.MemberNames.Single() + ":" + r.ErrorMessage).OrderBy(s => s));
        }
    }
}
