/*
 * A flat person row for paged lists that is not derived from PartyDTO. The employment fields are
 * plain stored values, and Gender and FinancialStatus are strings.
 */
#nullable disable
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class PersonPagedDTO : IAlphanumericIdentifiers
	{
        public PersonPagedDTO()
		{

        }

        /// <summary>
        /// Id is declared here directly, because the class has no base DTO to inherit it from.
        /// </summary>
        public Guid Id { get; set; }

        public Guid DefaultEmployeeId { get; set; }

        public string DefaultEmployeeDefinedFunction { get; set; }

        public string DefaultEmployeeRoleName { get; set; }

        public string Gender { get; set; }

        public string FinancialStatus { get; set; }

        /// <summary>
        /// BirthDate is non-nullable, so an unknown birth date reads as DateTime.MinValue.
        /// </summary>
        public DateTime BirthDate { get; set; }

        public string Surname { get; set; }

        public string SurnamePrefix { get; set; }

        public string FirstName { get; set; }

        public string Initials { get; set; }

        public string PrefixTitles { get; set; }

        public string SuffixTitles { get; set; }

        public string ExternalId { get; set; }

        public int? Number { get; set; }
		/// <summary>
		/// The image bytes are kept out of JSON; ImageBase64 is the image field that gets
		/// serialized.
		/// </summary>
		[JsonIgnore]
		public byte[] Image { get; set; }
		public string ImageBase64 { get; set; }

		[DisplayName("Gemaakt door")]
		public string CreatedById { get; set; }

		[DisplayName("Gewijzigd door")]
		public string ModifiedById { get; set; }

		[DisplayName("Gemaakt op")]
		public DateTime CreatedOn { get; set; }

		[DisplayName("Laatst gewijzigd op")]
		public DateTime LastModifiedOn { get; set; }

		[DisplayName("Bijgewerkt op")]
		public DateTime? UpdatedOn { get; set; }

		[DisplayName("Bijgewerkt door")]
		public string UpdatedById { get; set; }
	}
}
