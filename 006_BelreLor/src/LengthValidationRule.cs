/*
 * Checks that a file name, appended to every selected dossier path with one separator, stays
 * within 260 characters, and optionally that the name is not empty. The value may come as a string
 * or as the TextBox itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace BelreLor
{
    public class LengthValidationRule : ValidationRule
    {
        public List<string> DossierPaths { get; set; }
        public bool Required { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);
            string stringValue = value as string;
            if (stringValue == null)
            {
                stringValue = (value as TextBox).Text;
            }
            // For example, with a 250-character path, a 9-character name gives 250 + 10 = 260 and
            // passes, and a 10-character name gives 261 and fails.
            int length = stringValue.Length + 1; //add 1 for the '\' which is one of the characters we do not want

            // A length of 1 means the text itself is empty.
            if (Required && length == 1)
            {
                validationResult = new ValidationResult(false, Properties.Resources.FileNameRequired);
                return validationResult;
            }

            if (DossierPaths != null && DossierPaths.Count > 0)
            {
                // A single path that is too long fails the whole value, and checking stops at the
                // first such path.
                foreach (string path in this.DossierPaths)
                {
                    if (path.Length + length > 260)
                    {
                        validationResult = new ValidationResult(false, Properties.Resources.DossierSelectionPF_UrlPathLengthError);
                        break;
                    }
                }
            }
            return validationResult;
        }
    }
}
