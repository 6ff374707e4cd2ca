/*
 * Extends PartyDTO with a person's names, titles, gender, financial status and birth data, and
 * formats a display name in ToString. It also exposes read-only views of an internal default
 * employment. Every employment-derived property reads DefaultEmployment, which only code in the
 * same assembly can set.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class PersonDTO : PartyDTO
	{
		/// <summary>
		/// Gender and FinancialStatus serialize as enum names. Their DefaultValue attributes assign
		/// nothing, so both start null.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		[DefaultValue(Enums.Gender.Unknown)]
		public Gender? Gender { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		[DefaultValue(Enums.FinancialStatus.None)]
		public FinancialStatus? FinancialStatus { get; set; }

		[DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
		public DateTime? BirthDate { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BirthName { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BirthNamePrefix { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PrefixTitles { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SuffixTitles { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Surname { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SurnamePrefix { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string FirstName { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Initials { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Names { get; set; }

		[DataType(DataType.Password)]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		[Display(Name = "Herhaal wachtwoord")]
		public string NewPassword { get; set; }

	    /// <summary>
	    /// The override has its own storage, and virtual dispatch sends every access to it, whether
	    /// through PersonDTO or PartyDTO.
	    /// </summary>
	    public override DigitalAddressDTO EmailAddress { get; set; }

        internal Employee DefaultEmployment { get; set; }

        /// <summary>
        /// With no DefaultEmployment, this id reads as Guid.Empty and the text properties below
        /// read null.
        /// </summary>
        public Guid DefaultEmployeeId
		{
			get { return DefaultEmployment?.Id ?? Guid.Empty; }
		}

		public string DefaultEmployeeDefinedFunction
		{
			get
            {
                string function = DefaultEmployment?.Function;

                return function;
            }
		}

		public string DefaultEmployeeRoleName
		{
			get
            {
                string roleName = DefaultEmployment?.Role?.Name;

                return roleName;  
            }
		}

        /// <summary>
        /// This is null-safe only on DefaultEmployment: once that is set, its Organization must be
        /// non-null or this getter throws.
        /// </summary>
        public Guid DefaultOrganizationId
		{
			get { return DefaultEmployment?.Organization.Id ?? Guid.Empty; }
		}

		public string DefaultOrganizationName
		{
			get { return DefaultEmployment?.Organization.Name; }
		}
		/// <summary>
		/// Builds "Surname Suffix, Prefix Initials SurnamePrefix" and skips blank parts. For
		/// example, Surname "Jansen", SuffixTitles "MSc", PrefixTitles "Dr.", Initials "J." and
		/// SurnamePrefix "van" give "Jansen MSc, Dr. J. van". Without a surname no comma is added,
		/// so a suffix of "MSc" alone gives "MSc". If every part is blank, it falls back to
		/// base.ToString().
		/// </summary>
		public override string ToString()
		{
			string personName = "";
			if (SuffixTitles != null && SuffixTitles.Trim().Length > 0)
			{
				personName = " " + SuffixTitles.Trim();
			}

			if (Surname != null && Surname.Trim().Length > 0)
			{
				personName = Surname.Trim() + personName + ",";
			}

			if (PrefixTitles != null && PrefixTitles.Trim().Length > 0)
			{
				personName = personName + " " + PrefixTitles.Trim();
			}

			if (Initials != null && Initials.Trim().Length > 0)
			{
				personName = personName + " " + Initials.Trim();
			}

			if (SurnamePrefix != null && SurnamePrefix.Trim().Length > 0)
			{
				personName = personName + " " + SurnamePrefix.Trim();
			}

			personName = personName.Trim();
			if (String.IsNullOrEmpty(personName))
			{
				return base.ToString();
			}

			return personName;
		}
	}
}
