/*
 * Validation attribute that accepts a DigitalAddressDTO whose Address is a Twitter handle or
 * profile URL, and lets a null value or a null Address pass.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CustomTwitterValidator : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null && (value as DigitalAddressDTO).Address != null)
            {
                string url = (value as DigitalAddressDTO).Address;

                /*
                    Regular expression can be tested here: http://regexstorm.net/tester
                 */

                if (!Regex.IsMatch(url, @"^((http[s]?://)?((www|[a-zA-Z]{2}-[a-zA-Z]{2})\.)?twitter\.com/)?(#!/)?[@]?([A-Za-z0-9_]+)/?$", RegexOptions.IgnoreCase))
                {
                    // The error carries the resource key as its member name.
                    return new ValidationResult(Resources.InvalidAddress_Twitter, new[] { "InvalidAddress_Twitter" });
                }

                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }
    }
}
