/*
 * Checks a file name and reports only the first rule it breaks, in the order length, forbidden
 * characters, double dot, leading space. A null value becomes an empty string and passes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace BelreLor
{
    public class IllegalCharacterValidationRule : ValidationRule
    {
        /// <summary>
        /// The forbidden set includes both slash directions and the tab character, so path
        /// separators can never appear in the name.
        /// </summary>
        private char[] invalidChars = new char[] { '#', '%', '*', ':', ';', '<', '>', '?', '\\', '/', '{', '}', '|', '"', '&', '[', ']', '\t', '~', '+' };

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);
            string stringValue = (value ?? string.Empty).ToString();

            if (stringValue.Length > 128)
            {
                // The limit is inclusive, so exactly 128 characters still passes.
                validationResult = new ValidationResult(false, Properties.Resources.DossierSelectionPF_FilenameLengthError);
            }
            else if (stringValue.IndexOfAny(invalidChars) != -1)
            {
                validationResult = new ValidationResult(false, Properties.Resources.DossierSelectionPF_FilenameCharError);
            }
            else if (stringValue.Contains(".."))
            {
                // A ".." anywhere fails, as in "a..b", while a single dot, as in "a.b", is
                // allowed.
                validationResult = new ValidationResult(false, Properties.Resources.DossierSelectionPF_FilenameDotError);
            }
            else if (stringValue.StartsWith(" "))
            {
                // Only a leading space is rejected. Trailing spaces are not checked.
                validationResult = new ValidationResult(false, Properties.Resources.DossierSelectionPF_FilenameStartError);
            }

            return validationResult;
        }
    }
}
