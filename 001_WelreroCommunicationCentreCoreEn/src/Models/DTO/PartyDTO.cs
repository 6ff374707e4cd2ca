/*
 * Holds a party with contact details, addresses, audit fields and related collections, plus the
 * logic for its password hash and external id. SetPassword hashes a new password with the
 * algorithm named in settings, and it calls ComparePasswords to skip input that matches the stored
 * hash. ComparePasswords picks its verifier by the stored hash's length. DetermineExternalId reads
 * the current HTTP user to pick one entry from ExternalSupplierParties.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class PartyDTO : BusinessObjectDTO, ITransientBusinessObject, IBusinessObject, IAlphanumericIdentifiers, IClassificationDTOHolder, ICharacteristicValueDTOHolder, IMainObject
	{
		/// <summary>
		/// The three phone numbers start as new instances, so they are non-null on a fresh object.
		/// </summary>
		public PhoneNumberDTO PhoneNumber { get; set; } = new PhoneNumberDTO("Telefoon");
		public PhoneNumberDTO FaxNumber { get; set; } = new PhoneNumberDTO("Fax");
		public PhoneNumberDTO CellNumber { get; set; } = new PhoneNumberDTO("Mobiel");
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }

		[DisplayName("Extern id")]
		public string ExternalId { get; set; }

		[DisplayName("Party nummer")]
		[TypeConverter(typeof(int))]
		public int? Number { get; set; }

		/// <summary>
		/// The raw bytes are kept out of JSON; ImageBase64 is the image field that gets serialized.
		/// </summary>
		[JsonIgnore]
		public byte[] Image { get; set; }
		public string ImageBase64 { get; set; }
		public HttpPostedFileBase ImageFile { get; set; }
		
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string UserId { get; set; }

		/// <summary>
		/// ConvertEmptyStringToNull=false keeps an empty posted value as an empty string in MVC
		/// binding. The hash held here is never written to JSON.
		/// </summary>
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		[JsonIgnore]
		public string Password { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string Description { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string BankAccountNumber { get; set; }

		public string ObjectName { get; set; }

		public bool BlockMailing { get; set; }

		public string Type { get; set; }

		public Guid? TariffGroupId { get; set; }

		public string SortName { get; set; }

		public Guid? PartyVerifierId { get; set; }
		
		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string IBAN { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string BIC { get; set; }
		public bool AnonymousCreated { get; set; }

		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string SwiftCode { get; set; }
		public string AuthorizationAttribute { get; set; }
		public string AuthorizationType { get; set; }
		public DateTime? SepaStartDate { get; set; }

		[DataType(DataType.EmailAddress)]
		[DisplayFormat(ConvertEmptyStringToNull= false)]
		public string InvoiceEmailAddress { get; set; }

		/// <summary>
		/// Json.NET calls ShouldSerializeId by naming convention, so Id is written only when
		/// SerializeGuid is true. SerializeGuid defaults to false and is not serialized itself.
		/// </summary>
		public bool ShouldSerializeId()
		{
			return SerializeGuid;
		}
		[JsonIgnore]
		public bool SerializeGuid { get; set; }
		public int ExternalSupplierId { get; set; }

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

		public PhysicalAddressDTO VisitingAddress { get; set; }
		public PhysicalAddressDTO PostalAddress { get; set; }
		public PhysicalAddressDTO InvoiceAddress { get; set; }
		public virtual DigitalAddressDTO EmailAddress { get; set; }

		[CustomFacebookValidator]
		public DigitalAddressDTO Facebook { get; set; }
		
		[CustomLinkedInValidator]
		public DigitalAddressDTO LinkedIn { get; set; }
		public DigitalAddressDTO Instagram { get; set; }

		[CustomTwitterValidator]
		public DigitalAddressDTO Twitter { get; set; }
		public DigitalAddressDTO Website { get; set; }

		[JsonIgnore]
		public virtual ICollection<AdministrationDTO> Administrations { get; set; }
		
		[JsonIgnore]
		public virtual ICollection<ClassificationDTO> Classifications { get; set; }
		
		[JsonIgnore]
		public virtual ICollection<FlexObjectDTO> FlexObjects { get; set; }

		/// <summary>
		/// CharacteristicValues and PartyCharacteristicValues both read and write
		/// _characteristicValues, so setting either one replaces the collection seen through the
		/// other.
		/// </summary>
		[JsonIgnore]
		public virtual ICollection<CharacteristicValueDTO> CharacteristicValues
		{
			get => _characteristicValues;
			set => _characteristicValues = value;
		}

		[JsonIgnore]
		public virtual ICollection<CharacteristicValueDTO> PartyCharacteristicValues
		{
			get { return _characteristicValues; }
			set { _characteristicValues = value; }
		}

		[JsonIgnore]
		public virtual ICollection<ExternalSupplierPartyDTO> ExternalSupplierParties { get; set; }

		public object Profile { get; set; }
		private ICollection<CharacteristicValueDTO> _characteristicValues;

		/// <summary>
		/// Returns null outside an HTTP request, when the converted supplier id is -1, or when no
		/// entry matches. Otherwise it returns the ExternalId of the first ExternalSupplierParties
		/// entry whose ExternalSupplierId equals the current user's id, so among duplicates the
		/// first one wins. Once the id is not -1, ExternalSupplierParties must be non-null, because
		/// FirstOrDefault throws on a null source.
		/// </summary>
		public string DetermineExternalId()
		{
			string result = null;

			if (HttpContext.Current != null)
			{
                int currentExternalSupplierId = Convert.ToInt32(
                    HttpContext.Current.User.Identity.GetExternalSupplierId());

                if (currentExternalSupplierId != -1)
				{
					ExternalSupplierPartyDTO externalSupplierParty =
						ExternalSupplierParties.FirstOrDefault(
							esp => esp.ExternalSupplierId == currentExternalSupplierId);
					if (externalSupplierParty != null)
					{
						result = externalSupplierParty.ExternalId;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true when Password changed, and false when both values are null or the received
		/// password already matches. The XOR catches the cases where exactly one side is null, so
		/// ComparePasswords runs only when both are non-null. For example, a stored null with a
		/// received "a" gives true ^ false, so "a" is hashed; a stored hash with a received null
		/// clears Password. An empty string is not null and is hashed like any other value.
		/// </summary>
		public bool SetPassword(string receivedPassword)
		{
			if (Password != null || receivedPassword != null)
			{
				// Only update password if it's different
				if (Password == null ^ receivedPassword == null || !ComparePasswords(receivedPassword))
				{
					if (receivedPassword == null)
					{
						Password = null;
					}
					else
					{
						// Only the exact setting "SHA1Managed" uses the Enterprise Library hash
						// under that name; any other setting uses Crypto.HashPassword.
						if (Settings.Default.MembershipCryptographer == "SHA1Managed")
						{
							Password = Microsoft.Practices.EnterpriseLibrary.Security.Cryptography.Cryptographer.CreateHash(
								Settings.Default.MembershipCryptographer, receivedPassword);
						}
						else
						{
							Password = Crypto.HashPassword(receivedPassword);
						}
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Password must be non-null, because its Length is read first. A stored value of exactly
		/// 68 characters is checked with Crypto.VerifyHashedPassword, the counterpart of
		/// Crypto.HashPassword. Any other length goes to the Enterprise Library CompareHash with
		/// the configured cryptographer name.
		/// </summary>
		public bool ComparePasswords(string receivedPassword)
		{
			bool arePasswordsEqual = false;
			if (Password.Length == 68)
			{
				arePasswordsEqual = Crypto.VerifyHashedPassword(Password, receivedPassword);
			}
			else
			{
				arePasswordsEqual = Microsoft.Practices.EnterpriseLibrary.Security.Cryptography.Cryptographer.CompareHash(
					Settings.Default.MembershipCryptographer, receivedPassword, Password);
			}
			return arePasswordsEqual;
		}
	}
}
