/*
 * Fails only when the value's text is empty. A null value counts as empty. Whitespace passes,
 * because " " has length 1.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BelreLor
{
    public class MandatoryValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);
            string stringValue = (value ?? string.Empty).ToString();

            if (stringValue.Length == 0)
            {
                validationResult = new ValidationResult(false, Properties.Resources.MandatoryError);
            }

            return validationResult;
        }
    }
}
