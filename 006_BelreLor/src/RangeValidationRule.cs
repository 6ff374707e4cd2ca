/*
 * Accepts only text that parses as a 32-bit integer within the configured range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BelreLor
{
    public class RangeValidationRule : ValidationRule
    {
        public int MinimumValue { get; set; }
        public int MaximumValue { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);
            int intValue;

            // Both bounds are inclusive. With a minimum of 1 and a maximum of 10, "10" passes,
            // while "0", "11" and "abc" fail.
            if (!Int32.TryParse(value.ToString(), out intValue) || intValue > this.MaximumValue || intValue < this.MinimumValue)
            {
                // The resource string receives the minimum and the maximum as its first two format
                // arguments.
                validationResult = new ValidationResult(false, String.Format(Properties.Resources.RangeError, MinimumValue.ToString(), MaximumValue.ToString()));
            }

            return validationResult;
        }
    }
}
