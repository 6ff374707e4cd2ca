/*
 * Models a natural person as a Party subtype with name parts, titles, gender, birth data and
 * employments. ToString builds a display tag from five of those name parts.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class Person : Party
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this person
        /// </summary>
        /// <returns>The created person tag</returns>
        public override string ToString()
        {
            // Each trimmed, non-empty part extends the tag in a fixed order: suffix titles, then
            // the surname in front with a comma, then prefix titles, initials and surname prefix
            // after it. Example: SuffixTitles "PhD", Surname "Smith", PrefixTitles "Dr.", Initials
            // "J." and SurnamePrefix "van" give " PhD", then "Smith PhD,", and finally "Smith PhD,
            // Dr. J. van".
            var returnValue = "";
            var maybeSuffixTitles = this.SuffixTitles;
            if (maybeSuffixTitles != null)
            {
                maybeSuffixTitles = maybeSuffixTitles.Trim();
                if (maybeSuffixTitles.Length > 0)
                {
                    returnValue = " " + maybeSuffixTitles;
                }
            }

            var maybeSurname = this.Surname;
            if (maybeSurname != null)
            {
                maybeSurname = maybeSurname.Trim();
                if (maybeSurname.Length > 0)
                {
                    // The comma is added only when there is a surname. Without one the suffix
                    // keeps its leading space: suffix "PhD" with initials "J." gives " PhD J.".
                    returnValue = maybeSurname + returnValue + ",";
                }
            }

            var maybePrefixTitles = this.PrefixTitles;
            if (maybePrefixTitles != null)
            {
                maybePrefixTitles = maybePrefixTitles.Trim();
                if (maybePrefixTitles.Length > 0)
                {
                    returnValue = returnValue + " " + maybePrefixTitles;
                }
            }

            var maybeInitials = this.Initials;
            if (maybeInitials != null)
            {
                maybeInitials = maybeInitials.Trim();
                if (maybeInitials.Length > 0)
                {
                    returnValue = returnValue + " " + maybeInitials;
                }
            }

            var maybeSurnamePrefix = this.SurnamePrefix;
            if (maybeSurnamePrefix != null)
            {
                maybeSurnamePrefix = maybeSurnamePrefix.Trim();
                if (maybeSurnamePrefix.Length > 0)
                {
                    returnValue = returnValue + " " + maybeSurnamePrefix;
                }
            }

            // Removes the leading space left when the surname is missing, so " PhD J." becomes
            // "PhD J.". FirstName, Names and BirthName never take part in the tag.
            returnValue = returnValue.Trim();

            // Reached when all five parts are null or blank.
            if (string.IsNullOrEmpty(returnValue))
            {
                return base.ToString();
            }

            return returnValue;
        }
        public Person()
        {
            Employments = new HashSet<Employee>();
        }

        public string Gender { get; set; }

        public string FinancialStatus { get; set; }

        public DateTime? BirthDate { get; set; }

        public string Surname { get; set; }

        public string SurnamePrefix { get; set; }

        public string FirstName { get; set; }

        public string Initials { get; set; }

        public string Names { get; set; }

        public string BirthName { get; set; }

        public string BirthNamePrefix { get; set; }

        public string PrefixTitles { get; set; }

        public string SuffixTitles { get; set; }

        public virtual ICollection<Employee> Employments { get; set; }
    }
}
