/*
 * Validation attribute that checks the Address of a DigitalAddressDTO against a Facebook page or
 * profile URL pattern, and returns success when the value or its Address is null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class CustomFacebookValidator : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null && (value as DigitalAddressDTO).Address != null)
            {
                string url = (value as DigitalAddressDTO).Address;

                if (!Regex.IsMatch(url, @"(http[s]?://)?((www|[a-zA-Z]{2}-[a-zA-Z]{2})\.)?(facebook|fb)\.com/((pages|people)/[a-zA-Z0-9-\.]+/[0-9]+|public/[a-zA-Z0-9-\.]+|profile.php\?id=[0-9]+|[a-zA-Z0-9-\.]+)[/]?$", RegexOptions.IgnoreCase))
                {
                    return new ValidationResult(Resources.InvalidAddress_Facebook, new[] { "InvalidAddress_Facebook" });
                }

                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }
    }
}
