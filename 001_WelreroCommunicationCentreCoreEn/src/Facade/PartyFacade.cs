/*
 * Reads and writes party records of one Party subtype, mapping between entities and DTOs with
 * AutoMapper and using one repository per related table for addresses, characteristic values,
 * classifications, administrations, flex objects and verifiers. When the current web user carries
 * an external supplier id, the read methods swap the party's ExternalId for the id that supplier
 * uses, through UpdateExternalIdForExternalSupplier. Most update methods first take an untracked
 * snapshot of the stored party, then apply and save their changes. When the MutationLoggingEnabled
 * setting is on, they reload the party untracked and pass the property or collection differences
 * to the shared MutationLogger. Several paths read HttpContext.Current, so they behave differently
 * outside a web request.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using static Welrero.CommunicationCentre.Core.EntityCore.Extensions.GlobalExtensions.MutationLogging;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;


namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
	/// <summary>
	/// Generic over the DTO and entity of one Party subtype; the inherited repository serves
	/// TPartyEntity rows, while the fields below reach the related tables.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class PartyFacade<TPartyDTO, TPartyEntity> : BaseFacade<TPartyDTO, TPartyEntity> where TPartyDTO : PartyDTO where TPartyEntity : Party
	{
		/// <summary>
		/// Each related-entity repository is created by this facade's constructor and used only by
		/// its methods.
		/// </summary>
		private Repository<Address> addressRepository;
		private Repository<AddressType> addressTypeRepository;
		private Repository<Administration> administrationRepository;
		private Repository<ApplicationSetting> applicationSettingRepository;
		private Repository<BusinessObjectClassification> businessObjectClassificationRepository;
		private Repository<CharacteristicValue> characteristicValueRepository;
		private Repository<ExternalSupplierParty> externalSupplierPartyRepository;
		private Repository<PartyVerifier> partyVerifierRepository;
		/// <summary>
		/// Shared by every update and delete method to record field and collection changes when
		/// mutation logging is enabled.
		/// </summary>
		private readonly MutationLogger mutationLogger;

		public PartyFacade() : base()
		{
			this.addressRepository = new Repository<Address>();
			this.addressTypeRepository = new Repository<AddressType>();
			this.administrationRepository = new Repository<Administration>();
			this.applicationSettingRepository = new Repository<ApplicationSetting>();
			this.businessObjectClassificationRepository = new Repository<BusinessObjectClassification>();
			this.characteristicValueRepository = new Repository<CharacteristicValue>();
			this.externalSupplierPartyRepository = new Repository<ExternalSupplierParty>();
			this.partyVerifierRepository = new Repository<PartyVerifier>();
			this.mutationLogger = MutationLoggerFactory.GetInstance();
		}

		/// <summary>
		/// Resolves a party from an external id. When the user is authenticated and has an external
		/// supplier id, the id is looked up in that supplier's ExternalSupplierParty rows.
		/// Otherwise it is matched against the party table's own ExternalId. With supplier 7 and id
		/// "A1", the supplier row with ExternalId "A1" gives the party, and its DTO keeps "A1".
		/// </summary>
		public async Task<TPartyDTO> GetByExternalId(string externalId)
		{
			TPartyDTO dto = null;

			// Get the Id of the Party of the authenticated user (if any)
			Guid partyId = System.Web.HttpContext.Current == null ? Guid.Empty : System.Web.HttpContext.Current.User.Identity.GetPartyId();

			// Records that a supplier id was present, not that a match was found. When it is set,
			// a missing supplier row yields null instead of falling back to the party's own
			// ExternalId.
			bool externalSuppierFound = false;
			if (partyId != Guid.Empty)
			{
				// -1 is the value used throughout this class for "no external supplier", including
				// when there is no current request.
				int externalSupplierId = HttpContext.Current == null ? -1 : HttpContext.Current.User.Identity.GetExternalSupplierId();
				if (externalSupplierId != -1)
				{
					externalSuppierFound = true;
					ExternalSupplierParty externalSupplierParty = await externalSupplierPartyRepository.FirstOrDefault(x => x.ExternalSupplier.Id == externalSupplierId && x.ExternalId == externalId);
					if (externalSupplierParty != null)
					{
						// A supplier row may point at a party of another subtype; the DTO then
						// stays null.
						if (externalSupplierParty.Party is TPartyEntity)
						{
							dto = AutoMapper.Mapper.Map<TPartyDTO>((externalSupplierParty.Party as TPartyEntity));
							if (dto != null)
								dto.ExternalId = externalSupplierParty.ExternalId;
						}
						// Runs a second lookup by party Id and supplier, so the returned
						// ExternalId is the one stored for that supplier.
						if (dto != null)
							UpdateExternalIdForExternalSupplier(ref dto, externalSupplierId);
					}
				}
			}

			// In effect, the fallback runs whenever no supplier id applied: either no party is
			// attached to the user, or the user has no supplier id.
			if(partyId == Guid.Empty || (partyId != Guid.Empty && externalSuppierFound == false))
			{
				TPartyEntity party = await this.repository.FirstOrDefault(x => x.ExternalId == externalId);
				dto = AutoMapper.Mapper.Map<TPartyDTO>(party);
			}

			return dto;
		}

		/// <summary>
		/// Loads a tracked party by primary key, maps it, and then overlays the supplier-specific
		/// ExternalId when the current user has a supplier id.
		/// </summary>
		public virtual async Task<TPartyDTO> GetById(Guid id)
		{
			int externalSupplierId = HttpContext.Current == null ? -1 : HttpContext.Current.User.Identity.GetExternalSupplierId();
			TPartyDTO dto = AutoMapper.Mapper.Map<TPartyDTO>(await repository.GetById(id));
			if (dto != null)
			{
				UpdateExternalIdForExternalSupplier(ref dto, externalSupplierId);
			}

			return dto;
		}

		/// <summary>
		/// The query runs synchronously, and the result is wrapped in an already completed task;
		/// the first party with that number is mapped.
		/// </summary>
		public virtual Task<TPartyDTO> GetByNumber(int number)
		{
			var TPartyEntity = repository.SearchNoTracking(x => x.Number == number).FirstOrDefault();
			return Task.FromResult(AutoMapper.Mapper.Map<TPartyDTO>(TPartyEntity));
		}

		/// <summary>
		/// Same pattern as GetByNumber, matching the SecurityIdentifier string exactly.
		/// </summary>
		public virtual Task<TPartyDTO> GetBySID(string securityIdentifier)
		{
			var TPartyEntity = repository.SearchNoTracking(x => x.SecurityIdentifier == securityIdentifier).FirstOrDefault();
			return Task.FromResult(AutoMapper.Mapper.Map<TPartyDTO>(TPartyEntity));
		}

		/// <summary>
		/// Same as GetById, but the party is read without change tracking, so editing the returned
		/// data cannot affect the context.
		/// </summary>
		public override async Task<TPartyDTO> GetByIdWithNoTracking(Guid id)
		{
			int externalSupplierId = HttpContext.Current == null ? -1 : HttpContext.Current.User.Identity.GetExternalSupplierId();
			TPartyDTO dto = AutoMapper.Mapper.Map<TPartyDTO>(await repository.GetByIdNoTracking(x => x.Id == id));
			if (dto != null)
			{
				UpdateExternalIdForExternalSupplier(ref dto, externalSupplierId);
			}

			return dto;
		}

		/// <summary>
		/// Settings are scoped per administration. The result is null when no row has both this
		/// name and this administration id.
		/// </summary>
		public virtual string GetApplicationSetting(string settingName, Guid administrationId)
		{
			var setting = applicationSettingRepository.FirstNoTracking(x => x.Name == settingName && x.AdministrationId == administrationId);
			return setting?.Value;
		}

		/// <summary>
		/// Synchronous lookup of the first party linked to the given user id.
		/// </summary>
		public virtual TPartyDTO GetByUserId(string userId)
		{
			var TPartyEntity = repository.SearchNoTracking(x => x.UserId.Equals(userId)).FirstOrDefault();
			return AutoMapper.Mapper.Map<TPartyDTO>(TPartyEntity);
		}

		/// <summary>
		/// E-mail addresses are Address rows whose ObjectName holds the address text. Matches are
		/// sorted by the owning party's Type string and filtered to three types. Because the sort
		/// is alphabetical, "Employee" wins over "Organization", which wins over "Person". Returns
		/// null when no matching address belongs to one of those types.
		/// </summary>
		public virtual TPartyDTO GetByEmailAddress(string emailAddress)
		{
			List<Address> addresses = new List<Address>();

			try
			{
				addresses = addressRepository.SearchNoTracking(a => a.ObjectName.Equals(emailAddress)).OrderBy(a => a.Party.Type).ToList();
			}
			catch (Exception)
			{
				// Any failure of the address query reaches callers only as this
				// InvalidOperationException with a fixed message.
				throw new InvalidOperationException("Something went wrong during retrieval of e-mailadresses");

			}

			var firstResolvedAddress = addresses.FirstOrDefault(a => a.Party.Type == "Employee" || a.Party.Type == "Organization" || a.Party.Type == "Person");

			if (firstResolvedAddress != null)
			{
				// The party is read again through the typed repository so that the mapped result
				// is a TPartyEntity.
				var firstResolvedParty = firstResolvedAddress.PartyId;
				var party = repository.SearchNoTracking(x => x.Id == firstResolvedParty).FirstOrDefault();
				return AutoMapper.Mapper.Map<TPartyDTO>(party);
			}
			else
				return null;
		}

		/// <summary>
		/// Overwrites a stored party with the DTO's values. CreatedOn and ExternalId are taken from
		/// the stored row, so the DTO cannot change them. It then reconciles the supplier-specific
		/// external id, saves, and logs property mutations when enabled.
		/// </summary>
		public override async Task Update(TPartyDTO dto)
		{
			//Set not nullable properties if are null
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(p => p.Id == dto.Id);

			// CreatedOn is nullable; when it is null or DateTime.MinValue, the DTO's own value is
			// kept.
			if (partyFromDb.CreatedOn != null && partyFromDb.CreatedOn != DateTime.MinValue)
			{
				dto.CreatedOn = (DateTime)partyFromDb.CreatedOn;
			}

			dto.ExternalId = partyFromDb.ExternalId;

			// Maps onto the stored instance, so properties that the mapping does not set keep
			// their database values.
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map(dto, partyFromDb);
			// An empty image byte array is stored as null.
			if (partyToUpdate.Image != null && partyToUpdate.Image.Length == 0)
			{
				partyToUpdate.Image = null;
			}
			string partyExternalIdBefore = partyFromDb.ExternalId;
			// An ExternalSupplierId of -1 means no supplier, and the comparison below then uses
			// the party's own ExternalId.
			int externalSupplierId = dto.ExternalSupplierId;
			if (externalSupplierId != -1)
			{
				ExternalSupplierParty externalSupplierPartyBefore = partyFromDb.ExternalSupplierParties.FirstOrDefault(esp => esp.ExternalSupplierId == externalSupplierId);
				if(externalSupplierPartyBefore != null)
				{
					partyExternalIdBefore = externalSupplierPartyBefore.ExternalId;
				}
			}

			string externalIdAfter = dto.ExternalId;

			if (partyExternalIdBefore != externalIdAfter)
			{
				ExternalSupplierParty externalSupplierPartyToUpdate = await externalSupplierPartyRepository.FirstOrDefault(esp => esp.ExternalSupplierId == externalSupplierId && esp.PartyId == partyToUpdate.Id);
				externalSupplierPartyToUpdate.ExternalId = externalIdAfter;
				if (externalSupplierPartyToUpdate != null)
				{
					await externalSupplierPartyRepository.Update(externalSupplierPartyToUpdate);
				}
			}

			try
			{
				// The before-snapshot is read untracked before the update so that the later diff
				// compares the database state on either side of the save.
				TPartyEntity oldParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));
				await repository.Update(partyToUpdate);

				if (Properties.Settings.Default.MutationLoggingEnabled)
				{
				// The after-snapshot is re-read from the database rather than taken from
				// partyToUpdate, so the logged values are what was actually stored.
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));
				newParty.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations<TPartyEntity>(oldParty, newParty));

				mutationLogger.ProcessMutationsForLogging(newParty, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), dto.Id);
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Reconciles up to twelve address slots of the DTO with the stored Address rows: for each
		/// slot it creates, updates or deletes a row, and then logs the changes. It reads
		/// Request.Form whenever the party exists, so it must run inside a web request for existing
		/// parties.
		/// </summary>
		public virtual async Task UpdateAddresses(PartyDTO dto)
		{
			// Keys are AddressType names as stored in the database; values are the form-field
			// suffixes checked before a delete. Every key used in the slot dictionary below must
			// also appear here, or the lookup throws KeyNotFoundException.
			Dictionary<string, string> addressTypeProperties = new Dictionary<string, string>();
			addressTypeProperties.Add("Bezoekadres", "VisitingAddress.Place");
			addressTypeProperties.Add("Postadres", "PostalAddress.Place");
			addressTypeProperties.Add("Factuuradres", "InvoiceAddress.Place");
			addressTypeProperties.Add("Telefoon", "PhoneNumber.Number");
			addressTypeProperties.Add("Fax", "FaxNumber.Number");
			addressTypeProperties.Add("Mobiel", "CellNumber.Number");
			addressTypeProperties.Add("E-mail", "EmailAddress.Address");
			addressTypeProperties.Add("Website", "Website.Address");
			addressTypeProperties.Add("Facebook", "Facebook.Address");
			addressTypeProperties.Add("LinkedIn", "LinkedIn.Address");
			addressTypeProperties.Add("Twitter", "Twitter.Address");
			addressTypeProperties.Add("Instagram", "Instagram.Address");

			// Untracked snapshot of the party and its current addresses; it is used both to find
			// existing rows and as the before-state for collection logging.
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(org => org.Id == dto.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(dto);
			var addressTypes = await this.addressTypeRepository.GetAllNoTracking();

			//VisitingAddress, PostalAddress, InvoiceAddress, CommunicationNumber, WebAddress
			Dictionary<string, AddressDTO> addressTypeValuePairs = new Dictionary<string, AddressDTO>();
			// Each DTO slot is keyed by the same AddressType name, which ties a slot to its
			// database type.
			addressTypeValuePairs.Add("Bezoekadres", dto.VisitingAddress);
			addressTypeValuePairs.Add("Postadres", dto.PostalAddress);
			addressTypeValuePairs.Add("Factuuradres", dto.InvoiceAddress);
			addressTypeValuePairs.Add("Telefoon", dto.PhoneNumber);
			addressTypeValuePairs.Add("Fax", dto.FaxNumber);
			addressTypeValuePairs.Add("Mobiel", dto.CellNumber);
			addressTypeValuePairs.Add("E-mail", dto.EmailAddress);
			addressTypeValuePairs.Add("Website", dto.Website);
			addressTypeValuePairs.Add("Facebook", dto.Facebook);
			addressTypeValuePairs.Add("LinkedIn", dto.LinkedIn);
			addressTypeValuePairs.Add("Twitter", dto.Twitter);
			addressTypeValuePairs.Add("Instagram", dto.Instagram);

			foreach (var addressTypeValuePair in addressTypeValuePairs)
			{
				// A null slot is skipped entirely, so omitting a slot never deletes the stored
				// address of that type.
				if (addressTypeValuePair.Value != null)
				{
					// set default value when not set
					if (addressTypeValuePair.Value.DerivedAddressType == null)
					{
						// A slot without a DerivedAddressType gets its own key as the type.
						addressTypeValuePair.Value.DerivedAddressType = addressTypeValuePair.Key;
					}
					var addressTypeName = addressTypeValuePair.Key;
					var addressType = addressTypes.FirstOrDefault(type => type.Name == addressTypeName);

					// Only address types known by the system will be processed
					if (addressType != null)
					{
						Address convertedAddress = AutoMapper.Mapper.Map<Address>(addressTypeValuePair.Value);
						Address addressFromDb = null;

						if (partyFromDb != null)
						{
							// Only the first stored address of this type is considered; a party is
							// expected to have at most one per type.
							addressFromDb = partyFromDb.Addresses.Where(a => a.AddressTypeId == addressType.Id).FirstOrDefault();
						}

						bool hasDbValue = addressFromDb != null;
						// Emptiness is judged by the AddressDTO's string form: an empty string
						// means the slot carries no value.
						bool hasDtoValue = !string.IsNullOrEmpty(addressTypeValuePair.Value.ToString());
						string addressProperty = addressTypeProperties[addressTypeValuePair.Key];
						// Builds the posted form-field name, for example
						// "Person.PhoneNumber.Number" for a Person party and the key "Telefoon".
						// Failing that, it tries "Employee.Person.PhoneNumber.Number". No form
						// lookup happens when the party does not exist yet.
						string propertyEmployee = partyFromDb == null ? null : HttpContext.Current.Request.Form[partyFromDb.Type + "." + addressProperty];
						if (propertyEmployee == null && partyFromDb != null)
						{
							propertyEmployee = HttpContext.Current.Request.Form["Employee." + partyFromDb.Type + "." + addressProperty];
						}

						var operation = Operation.None;
						if (hasDbValue && !hasDtoValue)
						{
							// A stored address is deleted only when its form field was posted and
							// is blank. If the field was not posted, the stored row is left as is
							// even though the slot is empty.
							if (propertyEmployee != null && propertyEmployee.Trim() == "")
							{
								partyToUpdate.Addresses.Remove(convertedAddress);
								await addressRepository.DeleteById(addressFromDb.Id);
								operation = Operation.Delete;
							}
						}
						else if (!hasDbValue && hasDtoValue)
						{
							// New address: it gets a fresh id and the party's id.
							convertedAddress = convertedAddress.EnrichAddress(addressTypeName, addressTypes);
							convertedAddress.Id = Guid.NewGuid();
							convertedAddress.PartyId = partyToUpdate.Id;
							// Clearing the AddressType navigation matters because the types were
							// loaded untracked. In Entity Framework, adding an address that still
							// references such an object would also mark that object as a new row.
							convertedAddress.AddressType = null;

							await addressRepository.Add(convertedAddress);
							partyToUpdate.Addresses.Add(convertedAddress);
							operation = Operation.Create;
						}
						else if (hasDbValue && hasDtoValue)
						{
							// Only a real difference, as judged by AreAddressesEqual for this
							// type, triggers a write.
							if (!HelperMethods.AreAddressesEqual(addressTypeValuePair.Key, addressTypeValuePair.Value, addressFromDb))
							{
								convertedAddress = convertedAddress.EnrichAddress(addressTypeName, addressTypes);
								// Reusing the stored id and creation fields makes the update
								// overwrite the same row and keeps its original creator and
								// creation time.
								convertedAddress.Id = addressFromDb.Id;
								convertedAddress.PartyId = partyToUpdate.Id;
								convertedAddress.CreatedById = addressFromDb.CreatedById;
								convertedAddress.CreatedOn = addressFromDb.CreatedOn;
								convertedAddress.AddressType = null;

								await addressRepository.Update(convertedAddress);
								operation = Operation.Update;
							}
						}

						if (operation != Operation.None && Properties.Settings.Default.MutationLoggingEnabled)
						{
							if (operation == Operation.Create)
							{
								// For a create, the before-state is an empty Address carrying only
								// the new id, so the diff reports every filled field as new.
								addressFromDb = new Address { Id = convertedAddress.Id };
							}

							Address newAddress;
							if (operation != Operation.Delete)
							{
								// The after-state is read back untracked. Creation fields are
								// copied from the before-state so they do not show up as changes.
								newAddress = AutoMapper.Mapper.Map<Address>(repository.GetCurrentContext().Address.AsNoTracking().FirstOrDefault(x => x.Id == addressFromDb.Id));
								newAddress.CreatedOn = addressFromDb.CreatedOn;
								newAddress.CreatedById = addressFromDb.CreatedById;
							}
							else
							{
								// For a delete, the after-state is an empty Address with only the
								// id, so the diff reports every stored field as removed.
								newAddress = new Address { Id = addressFromDb.Id };
							}

							addressFromDb.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations<Address>(addressFromDb, newAddress));

							mutationLogger.ProcessMutationsForLogging(addressFromDb, operation, Guid.Empty.ToString(), newAddress.Id);
						}

					}
				}
			}

			//CollectionMutation logging:
			if(Properties.Settings.Default.MutationLoggingEnabled)
			{
				// The collection diff compares the snapshot taken at the start with a fresh
				// untracked read. It is logged against partyToUpdate, whose data comes from the
				// DTO.
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));

				partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

				mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), dto.Id);
			}
		}

		/// <summary>
		/// Links one existing administration to the party. It loads the party with its
		/// Administrations collection, attaches the administration from the same context and saves.
		/// No check is made for an existing link.
		/// </summary>
		public virtual async Task UpdateAdministration(PartyDTO party, AdministrationDTO administration)
		{
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(p => p.Id == party.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(party);
			// partyToUpdate only serves as the target of the collection log, so it carries the
			// stored administrations.
			partyToUpdate.Administrations = partyFromDb.Administrations;

			Guid administrationId = administration.Id;
			Guid partyId = partyFromDb.Id;


			TPartyEntity partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "Administrations");

			// Single throws when no administration has this id, so nothing is saved in that case.
			var administrationToAdd = repository.GetCurrentContext().Administration.Single(a => a.Id == administrationId);
			partyToUpdateById.Administrations.Add(administrationToAdd);

			await repository.SaveAsync();

			//CollectionMutation logging:
			if (Properties.Settings.Default.MutationLoggingEnabled)
			{
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == party.Id));

				partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

				mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), party.Id);
			}
		}

		/// <summary>
		/// Applies a list of characteristic values to the party, matching each one to a stored
		/// value by definition id. A null or empty list does nothing, not even logging.
		/// </summary>
		public virtual async Task UpdateCharacteristicValues(PartyDTO dto, List<CharacteristicValueDTO> characteristicValues)
		{
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(org => org.Id == dto.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(dto);

			if (characteristicValues != null && characteristicValues.Count > 0)
			{
				CharacteristicValue convertedCharacteristicValue;
				CharacteristicValue characteristicValueFromDb;
				bool hasDbValue;
				bool hasDtoValue;

				var operation = Operation.None;
				foreach (CharacteristicValueDTO characteristicValue in characteristicValues)
				{
					// Entries that are null or have a null ActualValue are skipped.
					if (characteristicValue != null && characteristicValue.ActualValue != null)
					{
						convertedCharacteristicValue = AutoMapper.Mapper.Map<CharacteristicValue>(characteristicValue);

						characteristicValueFromDb = null;

						if (partyFromDb != null)
						{
							// Matching uses Definition.Id, so both the stored values and the
							// mapped DTO must have their Definition populated.
							characteristicValueFromDb = partyFromDb.CharacteristicValues.FirstOrDefault(cv => cv.Definition.Id == convertedCharacteristicValue.Definition.Id);
						}

						hasDbValue = characteristicValueFromDb != null;
						hasDtoValue = !string.IsNullOrEmpty(characteristicValue.ActualValue.ToString());

						operation = Operation.None;
						// An empty value for an existing row is written onto that row and saved.
						// The row itself is kept, but the change is logged as a Delete.
						if (hasDbValue && !hasDtoValue)
						{
							characteristicValueFromDb.ActualValue = characteristicValue.ActualValue;
							await characteristicValueRepository.Update(characteristicValueFromDb);
							operation = Operation.Delete;
						}
						else if (!hasDbValue && hasDtoValue)
						{
							// A new value is inserted with raw SQL rather than through the
							// repository. Its id and party are set here so that they can be sent
							// as parameters.
							convertedCharacteristicValue.Id = Guid.NewGuid();
							convertedCharacteristicValue.PartyId = partyToUpdate.Id;
							convertedCharacteristicValue.CreatedOn = DateTime.Now;

							// Falls back to "Unknown" when there is no request, no user or no
							// identity name. The result is stored as both CreatedById and
							// ModifiedById.
							string identityName = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";

							// ValueDate, CreatedOn and LastModifiedOn take the database server's
							// time from getdate(). Year and Period are fixed at 0.
							string sqlStatement = @"
								INSERT INTO [dbo].[CharacteristicValue]
								(
									[Id]
								   ,[ActualValue]
								   ,[ValueDate]
								   ,[CreatedById]
								   ,[CreatedOn]
								   ,[ModifiedById]
								   ,[LastModifiedOn]
								   ,[CharacteristicDefinitionId]
								   ,[PartyId]
								   ,[Year]
								   ,[Period]
								)
								VALUES
								(
									@characteristicValueId
								   ,@actualValue
								   ,getdate()
								   ,@identityName -- CreatedById
								   ,getdate()
								   ,@identityName -- ModifiedById
								   ,getdate()
								   ,@characteristicDefinitionId
								   ,@partyId
								   ,0 -- Year
								   ,0 -- Period
								)";

							// Every variable value reaches the statement as a named parameter
							// rather than as text inside the SQL.
							Dictionary<string, object> paramsDict = new Dictionary<string, object>
							{
								{ "characteristicValueId", convertedCharacteristicValue.Id },
								{ "actualValue", convertedCharacteristicValue.ActualValue },
								{ "identityName", identityName },
								{ "characteristicDefinitionId", convertedCharacteristicValue.CharacteristicDefinitionId },
								{ "partyId", convertedCharacteristicValue.PartyId }
							};

							SqlHelper.ExecuteSqlStatement(sqlStatement, paramsDict);

							operation = Operation.Create;
						}
						else if (hasDbValue && hasDtoValue)
						{
							// A non-empty value for an existing row overwrites its ActualValue in
							// place.
							characteristicValueFromDb.ActualValue = characteristicValue.ActualValue;
							await characteristicValueRepository.Update(characteristicValueFromDb);
							operation = Operation.Update;
						}

						//PropertyMutation logging:
						if (operation != Operation.None && Properties.Settings.Default.MutationLoggingEnabled)
						{
							if (operation == Operation.Create)
							{
								// For a create, the before-state is an empty value holding only
								// the new id, so every stored field is logged as new.
								characteristicValueFromDb = new CharacteristicValue { Id = convertedCharacteristicValue.Id };
							}

							CharacteristicValue newCharacteristicValue;
							if (operation != Operation.Delete)
							{
								// The after-state is read back untracked, with the creation fields
								// copied across so that they are not reported as changed.
								newCharacteristicValue = AutoMapper.Mapper.Map<CharacteristicValue>(repository.GetCurrentContext().CharacteristicValue.AsNoTracking().FirstOrDefault(x => x.Id == characteristicValueFromDb.Id));
								newCharacteristicValue.CreatedOn = characteristicValueFromDb.CreatedOn;
								newCharacteristicValue.CreatedById = characteristicValueFromDb.CreatedById;
							}
							else
							{
								// The Delete path logs against an after-state that has only the
								// id, even though the row still exists.
								newCharacteristicValue = new CharacteristicValue { Id = characteristicValueFromDb.Id };
							}

							characteristicValueFromDb.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations<CharacteristicValue>(characteristicValueFromDb, newCharacteristicValue));

							mutationLogger.ProcessMutationsForLogging(characteristicValueFromDb, operation, Guid.Empty.ToString(), newCharacteristicValue.Id);
						}
					}
				}

				//CollectionMutation logging:
				if (Properties.Settings.Default.MutationLoggingEnabled)
				{
					// Once every entry has been processed, a single collection diff is logged for
					// the party.
					TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));

					partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

					mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), dto.Id);
				}
			}
		}

		/// <summary>
		/// Adds and then removes classification links for a party. Each added classification
		/// becomes a new BusinessObjectClassification row, saved one at a time. Each removal
		/// deletes the first link row for that classification, and ids with no link are ignored. A
		/// classification in both lists is therefore added and then has one link removed.
		/// </summary>
		public virtual async Task UpdateWithClassifications(PartyDTO party, List<ClassificationDTO> classificationsToRemove, List<ClassificationDTO> classificationsToAdd)
		{
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(p => p.Id == party.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(party);
			partyToUpdate.Classifications = partyFromDb.Classifications;

			//First add new Classifications:
			if (classificationsToAdd != null && classificationsToAdd.Count > 0)
			{
				for (int i = 0; i < classificationsToAdd.Count; i++)
				{
					Guid classificationId = classificationsToAdd[i].Id;
					Guid partyId = partyFromDb.Id;

					// The party is reloaded with its Classifications collection on every pass, so
					// each save builds on the previous one.
					TPartyEntity partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "Classifications");
					// Single throws when the classification id does not exist. Links saved in
					// earlier passes stay saved.
					var classificationToAdd = repository.GetCurrentContext().Classification.Single(c => c.Id == classificationId);

					var businessObjectClassification = new BusinessObjectClassification();
					businessObjectClassification.Id = Guid.NewGuid();
					businessObjectClassification.Classification = classificationToAdd;
					businessObjectClassification.Party = partyToUpdateById;

					partyToUpdateById.Classifications.Add(businessObjectClassification);

					await repository.SaveAsync();
				}
			}

			//Then delete Classifications:
			if (classificationsToRemove != null && classificationsToRemove.Count > 0)
			{
				for (int i = 0; i < classificationsToRemove.Count; i++)
				{
					Guid classificationId = classificationsToRemove[i].Id;
					Guid partyId = partyFromDb.Id;

					TPartyEntity partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "Classifications");
					// Only the link row is deleted; the classification itself is untouched.
					var classificationToRemove = partyToUpdateById.Classifications.Where(p => p.Classification.Id == classificationId).FirstOrDefault();

					if (classificationToRemove != null)
					{
						await businessObjectClassificationRepository.DeleteById(classificationToRemove.Id);
					}
				}
			}

			//CollectionMutation logging:
			if(Properties.Settings.Default.MutationLoggingEnabled)
			{
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == party.Id));

				partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

				mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), party.Id);
			}
		}

		/// <summary>
		/// Single-item version of UpdateWithClassifications: it adds first, then removes, and
		/// either argument may be null.
		/// </summary>
		public virtual async Task UpdateWithSingleClassification(PartyDTO party, ClassificationDTO classificationToRemove, ClassificationDTO classificationToAdd)
		{
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(p => p.Id == party.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(party);
			partyToUpdate.Classifications = partyFromDb.Classifications;

			//First add new Classification:
			if (classificationToAdd != null)
			{
				Guid classificationId = classificationToAdd.Id;
				Guid partyId = partyFromDb.Id;

				Party partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "Classifications");
				var classificationToAddById = repository.GetCurrentContext().Classification.Single(c => c.Id == classificationId);

				var businessObjectClassification = new BusinessObjectClassification();
				businessObjectClassification.Id = Guid.NewGuid();
				businessObjectClassification.Classification = classificationToAddById;
				businessObjectClassification.Party = partyToUpdateById;

				partyToUpdateById.Classifications.Add(businessObjectClassification);

				await repository.SaveAsync();
			}

			//Then delete Classification:
			if (classificationToRemove != null)
			{
				Guid classificationId = classificationToRemove.Id;
				Guid partyId = partyFromDb.Id;

				Party partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "Classifications");
				// SingleOrDefault throws if the party has more than one link to the same
				// classification.
				var classificationToRemoveById = partyToUpdateById.Classifications.Where(p => p.Classification.Id == classificationId).SingleOrDefault();

				if (classificationToRemoveById != null)
				{
					await businessObjectClassificationRepository.DeleteById(classificationToRemoveById.Id);
				}
			}

			//CollectionMutation logging:
			if(Properties.Settings.Default.MutationLoggingEnabled)
			{
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == party.Id));

				partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

				mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), party.Id);
			}
		}

		/// <summary>
		/// Adds and then removes one flex object from the party's FlexObjects collection. Flex
		/// objects are linked directly, with no link entity, and each change is saved right away.
		/// </summary>
		public virtual async Task UpdateWithSingleFlexObject(PartyDTO party, FlexObjectDTO flexObjectToRemove, FlexObjectDTO flexObjectToAdd)
		{
			TPartyEntity partyFromDb = await repository.GetByIdNoTracking(p => p.Id == party.Id);
			TPartyEntity partyToUpdate = AutoMapper.Mapper.Map<TPartyEntity>(party);
			partyToUpdate.FlexObjects = partyFromDb.FlexObjects;

			//First add new FlexObject:
			if (flexObjectToAdd != null)
			{
				Guid flexObjectId = flexObjectToAdd.Id;
				Guid partyId = partyFromDb.Id;

				Party partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "FlexObjects");
				// Single throws when the flex object id does not exist, and the party is left
				// unchanged.
				var flexObjectToAddById = repository.GetCurrentContext().FlexObject.Single(f => f.Id == flexObjectId);

				partyToUpdateById.FlexObjects.Add(flexObjectToAddById);

				await repository.SaveAsync();
			}

			//Then delete FlexObject:
			if (flexObjectToRemove != null)
			{
				Guid flexObjectId = flexObjectToRemove.Id;
				Guid partyId = partyFromDb.Id;

				Party partyToUpdateById = await repository.GetWithIncludedCollection(p => p.Id == partyId, "FlexObjects");
				var flexObjectToRemoveById = repository.GetCurrentContext().FlexObject.Single(f => f.Id == flexObjectId);

				if (flexObjectToRemoveById != null)
				{
					partyToUpdateById.FlexObjects.Remove(flexObjectToRemoveById);
					await repository.SaveAsync();
				}
			}

			//CollectionMutation logging:
			if(Properties.Settings.Default.MutationLoggingEnabled)
			{
				TPartyEntity newParty = AutoMapper.Mapper.Map<TPartyEntity>(repository.GetCurrentContext().Party.AsNoTracking().FirstOrDefault(x => x.Id == party.Id));

				partyToUpdate.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations<TPartyEntity>(partyFromDb, newParty));

				mutationLogger.ProcessMutationsForLogging(partyToUpdate, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Update, Guid.Empty.ToString(), party.Id);
			}
		}

		/// <summary>
		/// When a supplier id is given and that supplier has a row for this party, the DTO's
		/// ExternalId is replaced with the supplier's id. Otherwise the DTO is left unchanged. Each
		/// call runs one query.
		/// </summary>
		public virtual void UpdateExternalIdForExternalSupplier(ref TPartyDTO partyDTO, int externalSupplierId)
		{
			if (externalSupplierId != -1)
			{
				Guid partyId = partyDTO.Id;
				ExternalSupplierParty externalSupplierParty = externalSupplierPartyRepository.SearchNoTracking(x => x.ExternalSupplier.Id == externalSupplierId && x.Party.Id == partyId).FirstOrDefault();
				if (externalSupplierParty != null)
				{
					partyDTO.ExternalId = externalSupplierParty.ExternalId;
				}
			}
		}

		/// <summary>
		/// The holders' current ExternalId is treated as the party's own ExternalId and swapped for
		/// the supplier's. For example, with supplier 7, "P1" becomes "S9" when supplier 7 stores
		/// "S9" for the party whose ExternalId is "P1". Each item costs one query. The updates
		/// persist only if re-enumerating idHolders yields the same objects.
		/// </summary>
		public virtual void UpdateExternalIdsForExternalSupplier<TAlphanumericIdHolder>(ref IEnumerable<TAlphanumericIdHolder> idHolders, int externalSupplierId) where TAlphanumericIdHolder : IAlphanumericIdentifiers
		{
			if (externalSupplierId != -1)
			{
				foreach (TAlphanumericIdHolder idHolder in idHolders)
				{
					string externalId = idHolder.ExternalId;
					ExternalSupplierParty externalSupplierParty = externalSupplierPartyRepository.SearchNoTracking(x => x.ExternalSupplier.Id == externalSupplierId && x.Party.ExternalId == externalId).FirstOrDefault();
					if (externalSupplierParty != null)
					{
						idHolder.ExternalId = externalSupplierParty.ExternalId;
					}
				}
			}
		}

		/// <summary>
		/// Creates a verifier for the party with LockLogin off and points the party and the DTO at
		/// it. The verifier row is added before the party is updated so that the id the party
		/// refers to already exists.
		/// </summary>
		public async Task AddPartyVerifier(TPartyDTO dto)
		{
			try
			{
				PartyVerifier partyVerifier = new PartyVerifier();
				partyVerifier.Id = Guid.NewGuid();
				partyVerifier.LockLogin = false;
				partyVerifier.PartyId = dto.Id;

				await partyVerifierRepository.Add(partyVerifier);

				TPartyEntity party = await repository.GetById(dto.Id);
				party.PartyVerifierId = partyVerifier.Id;
				await repository.Update(party);

				dto.PartyVerifierId = partyVerifier.Id;
			}
			catch (Exception e)
			{
				// Any failure is rethrown as an InvalidOperationException that carries the
				// original exception.
				throw new InvalidOperationException("An error occured while trying to create a party verifier", e);
			}
		}

		/// <summary>
		/// Deletes the verifier first and then clears the party's reference. dto.PartyVerifierId
		/// must have a value; if it is null, the resulting exception is rewrapped like any other
		/// failure.
		/// </summary>
		public async Task DeletePartyVerifier(TPartyDTO dto)
		{
			try
			{
				await partyVerifierRepository.DeleteById(dto.PartyVerifierId.Value);
				TPartyEntity party = await repository.GetByIdNoTracking(p => p.Id == dto.Id);
				party.PartyVerifierId = null;
				await repository.Update(party);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("An error occured while trying to delete the party verifier", e);
			}
		}

		/// <summary>
		/// Removes the party's dependents before the party row itself, so no address,
		/// classification link, characteristic value or verifier still refers to it. After saving,
		/// it logs every stored field as removed when mutation logging is on.
		/// </summary>
		public override async Task Delete(TPartyDTO dto)
		{
			TPartyEntity entityToDelete = await repository.GetByIdNoTracking(p => p.Id == dto.Id);
			if (entityToDelete.Addresses.Count > 0)
			{
				List<Address> addresses = entityToDelete.Addresses.ToList();
				// The collection is copied to a list first, so deletes do not modify the sequence
				// being iterated.
				for (int i = addresses.Count - 1; i >= 0; i--)
				{
					await addressRepository.Delete(addresses[i]);
				}
			}

			if (entityToDelete.Classifications.Count > 0)
			{
				// Clearing the collection and updating the party removes its classification links.
				entityToDelete.Classifications.Clear();
				await repository.Update(entityToDelete);
			}

			if (entityToDelete.CharacteristicValues.Count > 0)
			{
				List<CharacteristicValue> characteristicValues = entityToDelete.CharacteristicValues.ToList();
				for (int i = characteristicValues.Count - 1; i >= 0; i--)
				{
					await characteristicValueRepository.Delete(characteristicValues[i]);
				}
			}

			// The removal goes through DeletePartyVerifier, which uses dto.PartyVerifierId, so the
			// DTO must carry the same verifier id as the stored party.
			if (entityToDelete.PartyVerifierId != null && entityToDelete.PartyVerifierId != Guid.Empty)
			{
				await DeletePartyVerifier(dto);
			}

			// The party is reloaded because the earlier updates and the verifier removal changed
			// the stored row.
			entityToDelete = await repository.GetByIdNoTracking(p => p.Id == dto.Id);
			await repository.Delete(entityToDelete);

			await this.SaveAsync();

			if (Properties.Settings.Default.MutationLoggingEnabled)
			{
				// The after-state holds only the id, so the diff lists every value of the deleted
				// party.
				Party newParty = new Party { Id = entityToDelete.Id };
				entityToDelete.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations<Party>(entityToDelete, newParty));

				mutationLogger.ProcessMutationsForLogging(entityToDelete, global::Welrero.CommunicationCentre.Core.EntityCore.Extensions.Operation.Delete, Guid.Empty.ToString(), entityToDelete.Id);
			}
		}
	}
}
