/*
 * Marks an attachment's file name that another attachment to be saved already uses. Callers
 * validate the TextBox only after finding the name among the others, so the rule always reports
 * the error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BelreLor
{
    public class FileNameExistValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(false, Properties.Resources.saveMailAttachmentsPF_fileFoundError);
        }
    }
}
