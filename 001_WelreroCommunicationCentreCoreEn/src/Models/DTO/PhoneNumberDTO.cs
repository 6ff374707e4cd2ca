/*
 * Holds a phone or fax number split into country code, area code and subscriber number. It formats
 * these for display and validates them against the type named in DerivedAddressType. ToString
 * passes the three parts to FormatPhoneNumber, which builds a prefix and then groups the
 * subscriber digits through FormatSubscriberNumber. Validate checks lengths only when the country
 * code is empty or ends in "31".
 */
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PhoneNumberDTO : AddressDTO, IValidatableObject
    {
        public PhoneNumberDTO()
        {
        }

        /// <summary>
        /// Sets the type name that Validate switches on.
        /// </summary>
        public PhoneNumberDTO(string derivedAddressType)
        {
            DerivedAddressType = derivedAddressType;
        }

        [DataType(DataType.PhoneNumber)]
        public string CountryCode { get; set; }

        [DataType(DataType.PhoneNumber)]
        public string AreaCode { get; set; }

        [DataType(DataType.PhoneNumber)]
        public string Number { get; set; }

        [JsonIgnore]
        public Guid PartyId { get; set; }

        public override string ToString()
        {
            return FormatPhoneNumber(CountryCode, AreaCode, Number);
        }

        /// <summary>
        /// Parses the codes with Convert.ToInt32, which drops leading zeros. For example, "31",
        /// "020" and "1234567" give "+31 - (0)20 - 123 45 67". Without a country code the result is
        /// "020 - 123 45 67". An empty subscriber number returns null. A code that is not numeric
        /// or is too large for an Int32 lands in the catch, which returns the non-empty parts
        /// joined by spaces, e.g. "31a 20 1234567".
        /// </summary>
        private static string FormatPhoneNumber(string countryNumber, string areaNumber, string subscriberNumber)
        {
            var outputNumber = (string)null;
            try
            {
                var cultureInfo = CultureInfo.CurrentCulture;
                if (!string.IsNullOrEmpty(subscriberNumber))
                {
                    if (!string.IsNullOrEmpty(countryNumber))
                    {
                        outputNumber = "+" + Convert.ToInt32(countryNumber, cultureInfo).ToString(cultureInfo) + " - ";
                        if (!string.IsNullOrEmpty(areaNumber))
                            outputNumber = outputNumber + "(0)" + Convert.ToInt32(areaNumber, cultureInfo).ToString(cultureInfo) + " - ";
                    }
                    else if (!string.IsNullOrEmpty(areaNumber))
                        outputNumber = "0" + Convert.ToInt32(areaNumber, cultureInfo).ToString(cultureInfo) + " - ";
                    outputNumber += FormatSubscriberNumber(subscriberNumber);
                    return outputNumber;
                }
            }
            catch
            {
                outputNumber = string.Join(" ", new[] { countryNumber, areaNumber, subscriberNumber }.Where(part => !string.IsNullOrEmpty(part)));
            }
            return outputNumber;
        }

        /// <summary>
        /// Removes whitespace, then groups the digits in pairs. An odd length first takes a group
        /// of three, so the remaining length is even. For example, "1234567" gives "123 45 67" and
        /// "1234" gives "12 34". Inputs of three characters or fewer are returned unchanged.
        /// </summary>
        private static string FormatSubscriberNumber(string inputNumber)
        {
            var formattedNumber = "";
            var input = Regex.Replace(inputNumber, "\\s", "");
            if (input.Length > 3)
            {
                if (input.Length % 2 != 0)
                {
                    formattedNumber = input.Substring(0, 3);
                    input = input.Substring(3);
                }
                for (; input.Length > 0; input = input.Substring(2))
                {
                    if (!string.IsNullOrEmpty(formattedNumber))
                        formattedNumber = formattedNumber + " " + input.Substring(0, 2);
                    else
                        formattedNumber = formattedNumber + input.Substring(0, 2);
                }
            }
            else
                formattedNumber = input;
            return formattedNumber;
        }

        /// <summary>
        /// An iterator, so the checks run only when the results are enumerated. For "Telefoon" and
        /// "Fax", an empty area code and number pass. Otherwise only the first failing rule is
        /// reported: area code length 3 to 4, number length 6 to 7, then a combined length of 10.
        /// For example, "020" with "1234567" passes, and "0201" with "1234567" fails the combined
        /// length. Lengths count characters, not digits.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!string.IsNullOrEmpty(CountryCode) && !CountryCode.EndsWith("31"))
                yield break;
            switch (DerivedAddressType)
            {
                case "Telefoon":
                case "Fax":
                    if (string.IsNullOrEmpty(AreaCode) && string.IsNullOrEmpty(Number))
                        yield break;
                    if (AreaCode == null || AreaCode.Length < 3 || AreaCode.Length > 4)
                    {
                        yield return new ValidationResult(Resources.PhoneNumber_InvalidAreaCode, new List<string>()
                        {
                            "InvalidAddress_AreaCode"
                        });
                    }
                    else if (Number == null || Number.Length < 6 || Number.Length > 7)
                    {
                        yield return new ValidationResult(Resources.PhoneNumber_InvalidSubscriberNumber, new List<string>()
                        {
                            "InvalidAddress_Number"
                        });
                    }
                    else if (AreaCode.Length + Number.Length != 10)
                    {
                        var str = DerivedAddressType == "Telefoon" ? Resources.PhoneNumber_Landline + " " + Resources.PhoneNumber_InvalidLength : Resources.PhoneNumber_FaxNumber + " " + Resources.PhoneNumber_InvalidLength;
                        yield return new ValidationResult(str, new List<string>()
                        {
                            "InvalidAddress_Number"
                        });
                    }
                    break;
                // Mobile numbers only need to be 10 characters long when given; AreaCode is not
                // checked. Any other type yields no results.
                case "Mobiel":
                    if (!string.IsNullOrEmpty(Number) && Number.Length != 10)
                    {
                        var lengthError = Resources.PhoneNumber_CellNumber + " " + Resources.PhoneNumber_InvalidLength;
                        yield return new ValidationResult(lengthError, new List<string>()
                        {
                            "InvalidAddress_Number"
                        });
                    }
                    break;
            }
        }
    }
}
