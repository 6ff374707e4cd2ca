/*
 * Marks a file name that already exists in the chosen dossier. Callers validate the TextBox only
 * after the server reported the name as taken, so the rule always reports the error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BelreLor
{
    public class FileNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(false, Properties.Resources.FilenameExistError);
        }
    }
}
