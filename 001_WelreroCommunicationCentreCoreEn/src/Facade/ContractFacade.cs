/*
 * Reads and writes contracts, contract details, register subscriptions, shop order details and a
 * contract's two invoice addresses through per-entity repositories, converting between entities
 * and DTOs with AutoMapper. Paged reads filter with a repository search, sort, skip (page - 1) *
 * pageSize rows and map the slice to DTOs. Every add and update writes through a repository first;
 * then, when the MutationLoggingEnabled setting is on, a before and an after version of the entity
 * are compared and the resulting mutations are handed to the shared mutation logger.
 * AddRegisterSubscription then runs a SQL batch that needs the row just added, and UpdateAddresses
 * handles each invoice address separately before logging the contract as a whole.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
	/// <summary>
	/// Generic over a contract DTO and entity type; the `repository` used in UpdateAddresses is not
	/// declared in this class, while the repositories below are fixed to concrete entity types.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public class ContractFacade<TContractDTO, TContractEntity> : BaseFacade<TContractDTO, TContractEntity> 
		where TContractDTO : ContractDTO
		where TContractEntity : Contract
	{
		private Repository<Address> addressRepository;
		private Repository<AddressType> addressTypeRepository;
		private Repository<Contract> contractRepository;
		private Repository<ContractDetail> contractDetailRepository;
		private Repository<ContractType> contractTypeRepository;
		private Repository<ShopOrderDetail> shopOrderDetailRepository;
		private Repository<RegisterSubscription> registerSubscriptionRepository;
		/// <summary>
		/// Taken from the factory once per facade instance and used by every add and update method
		/// for mutation logging.
		/// </summary>
		private readonly MutationLogger mutationLogger;

		/// <summary>
		/// Each facade instance builds its own repository for every entity type it touches.
		/// </summary>
		public ContractFacade()
		{
			addressRepository = new Repository<Address>();
			addressTypeRepository = new Repository<AddressType>();
			contractRepository = new Repository<Contract>();
			contractDetailRepository = new Repository<ContractDetail>();
			contractTypeRepository = new Repository<ContractType>();
			shopOrderDetailRepository = new Repository<ShopOrderDetail>();
			registerSubscriptionRepository = new Repository<RegisterSubscription>();
			mutationLogger = GlobalExtensions.MutationLogging.MutationLoggerFactory.GetInstance();
		}

		#region Read data

		/// <summary>
		/// Loads all contract types through the repository's no-tracking read and maps them to
		/// DTOs.
		/// </summary>
		public async Task<List<ContractTypeDTO>> GetAllContractTypesWithNoTracking(Guid partyId)
		{
			var contractTypes = new List<ContractType>();

			contractTypes = await contractTypeRepository.GetAllNoTracking();

			return Mapper.Map<List<ContractTypeDTO>>(contractTypes);
		}

		/// <summary>
		/// Matches the exact type name within one administration; the result is an empty list when
		/// nothing matches and can hold more than one entry.
		/// </summary>
		public List<ContractTypeDTO> GetContractTypeForAdministration(string contractTypeName, Guid administrationId)
		{
			var contractTypes = new List<ContractType>();

			contractTypes = contractTypeRepository
				.Search(x => x.Name == contractTypeName && x.AdministrationId == administrationId).ToList();

			return Mapper.Map<List<ContractTypeDTO>>(contractTypes);
		}

		public List<ContractDTO> GetContractsByPartyIdPaged(Guid partyId, int page, int pageSize)
		{
			var retVal = new List<Contract>();

			// Pages are counted from 1: page 1 with pageSize 20 skips 0 rows, page 3 skips 40.
			int startingRow = (page - 1) * pageSize;

			// Sorting happens before Skip and Take, so each page is a slice of the list ordered by
			// contract type name.
			retVal = contractRepository.Search(x => x.ContracteeId == partyId)
				.OrderBy(x => x.ContractType.Name)
				.Skip(startingRow)
				.Take(pageSize)
				.ToList();

			return Mapper.Map<List<ContractDTO>>(retVal);
		}

		public List<ContractDetailDTO> GetContractDetailsByContractIdPaged(Guid contractId, int page, int pageSize)
		{
			var retVal = new List<ContractDetail>();

			int startingRow = (page - 1) * pageSize;

			// Same paging as for contracts, but ordered by the detail's ObjectName.
			retVal = contractDetailRepository.Search(x => x.ContractId == contractId)
				.OrderBy(x => x.ObjectName)
				.Skip(startingRow)
				.Take(pageSize)
				.ToList();

			return Mapper.Map<List<ContractDetailDTO>>(retVal);
		}

		/// <summary>
		/// Reads through the repository's normal FirstOrDefault, unlike the no-tracking variant
		/// below.
		/// </summary>
		public async Task<ContractDetailDTO> GetContractDetailById(Guid contractDetailId)
		{
			var retVal = await contractDetailRepository
				.FirstOrDefault(x => x.Id == contractDetailId);

			return Mapper.Map<ContractDetailDTO>(retVal);
		}

		public ContractDetailDTO GetContractDetailByIdWithNoTracking(Guid contractDetailId)
		{
			var retVal = contractDetailRepository
				.SearchNoTracking(x => x.Id == contractDetailId).FirstOrDefault();

			return Mapper.Map<ContractDetailDTO>(retVal);
		}

		public List<ContractDetailDTO> GetContractDetailsByPartyIdPaged(Guid contractId, Guid partyId, int page, int pageSize)
		{
			var retVal = new List<ContractDetail>();

			int startingRow = (page - 1) * pageSize;

			// The contract must match both the Id and the contractee party, so a contract owned by
			// another party gives the same result as a missing one.
			var contract = contractRepository.Search(x => x.Id == contractId && x.ContracteeId == partyId).FirstOrDefault();

			if (contract != null)
			{
				// Paging here runs in memory over the contract's ContractDetails collection, not
				// as a database query.
				retVal = contract.ContractDetails
					.OrderBy(c => c.Contract.ContractType.Name)
					.Skip(startingRow)
					.Take(pageSize)
					.ToList();

				return Mapper.Map<List<ContractDetailDTO>>(retVal);
			}
		
			// Null, not an empty list, tells the caller the contract was not found for this party;
			// an existing contract past its last page gives an empty list.
			return null;
		}

		public async Task<List<RegisterSubscriptionDTO>> GetSubscriptionsByPersonId(Guid personId)
		{
			// Every subscription whose receiver is the given person is included, mapped to a DTO
			// list.
			var retVal = registerSubscriptionRepository.Search(e => e.ReceiverId == personId);

			return Mapper.Map<List<RegisterSubscriptionDTO>>(retVal);
		}

		public async Task<OrganizationDTO> GetEmployerData(string number)
		{
			OrganizationDTO employer = null;

			// Only the first subscription with this Number is used.
			var subscription = registerSubscriptionRepository.Search(e => e.Number == number.ToString()).FirstOrDefault();
			if (subscription != null)
			{
				var person = subscription.Receiver as Person;
				// The employer comes from the employment flagged IsDefault; when there is no
				// subscription or no default employment, null is returned.
				var employment = person.Employments.FirstOrDefault(emp => emp.IsDefault);

				if (employment != null)
				{
					employer = Mapper.Map<OrganizationDTO>(employment.Organization);
				}
			}

			return employer;
		}

		#endregion /Read data

		#region Create data
		[Obsolete]
		public async Task<ContractDetailDTO> AddContractDetail(ContractDetailDTO dto)
		{
			// Scalar properties are initialised on the DTO before mapping, so the entity added
			// below carries them too.
			dto.InitializeScalarProperties();
			var contractDetailToAdd = Mapper.Map<ContractDetail>(dto);

			await contractDetailRepository.Add(contractDetailToAdd);

			if (Settings.Default.MutationLoggingEnabled)
			{
				var oldContractDetail = new ContractDetail
				{
					Id = contractDetailToAdd.Id
				}; // @NOTICE: As this model doesn't exist yet in DB we can only supply an empty model containing the Id.

				// Because the before version holds only the Id, every property set on the new
				// entity is reported as a mutation.
				contractDetailToAdd.PropertyMutations.AddRange(
					GenericHelpers.ProcessPropertyMutations(oldContractDetail, contractDetailToAdd));

				mutationLogger.ProcessMutationsForLogging(contractDetailToAdd, Operation.Create, Guid.Empty.ToString(), contractDetailToAdd.Id, null, null);
			}

			// Returns the DTO it was given, not the mapped entity.
			return dto;
		}

		/// <summary>
		/// Adds the subscription, logs it like the other add methods, then runs a SQL batch that
		/// gives the new row its registration reason and an initial status.
		/// </summary>
		public async Task<RegisterSubscriptionDTO> AddRegisterSubscription(RegisterSubscriptionDTO dto)
		{
			dto.InitializeScalarProperties();
			var registerSubscriptionToAdd = Mapper.Map<RegisterSubscription>(dto);

			await registerSubscriptionRepository.Add(registerSubscriptionToAdd);

			if (Settings.Default.MutationLoggingEnabled)
			{
				var oldRegisterSubscription = new RegisterSubscription
				{
					Id = registerSubscriptionToAdd.Id
				}; // @NOTICE: As this model doesn't exist yet in DB we can only supply an empty model containing the Id.

				registerSubscriptionToAdd.PropertyMutations.AddRange(
					GenericHelpers.ProcessPropertyMutations(oldRegisterSubscription, registerSubscriptionToAdd));

				mutationLogger.ProcessMutationsForLogging(registerSubscriptionToAdd, Operation.Create, Guid.Empty.ToString(), registerSubscriptionToAdd.Id, null, null);
			}

            #region Set status and reason registration
            // The batch runs after the repository add and finds its rows by the subscription's Id:
            // it sets ReasonRegistrationId and RegistrationDate on the ContractDetail row with
            // that Id, inserts an AssignedStatus row and then links it. The reason and status are
            // found by names stored in ApplicationSetting for the administration flagged
            // IsDefault.
            try
			{
				var registerSubscriptionId = registerSubscriptionToAdd.Id.ToString();
				// The user name is null outside a web request or without an identity; the
				// parameter step below sends it as DBNull so SQL receives NULL.
				var currentUser = HttpContext.Current?.User?.Identity?.Name;

				// The INSERT has no column list, so its thirteen values must match the
				// AssignedStatus columns in number and order. Reason, subscription link and start
				// date are set in a separate UPDATE, which the SQL's own comment ties to firing a
				// trigger.
				var sqlToExecute = @"
					-- Standaardadministratie
					declare @administrationId uniqueidentifier =
					(
						select
							Administration.Id 
						from
							Administration 
						where
							Administration.IsDefault = 1
					)

					-- Reden registratie ('Onbekend')
					declare @reasonRegistrationName varchar(max) =
					(
						select
							ApplicationSetting.Value
						from
							ApplicationSetting
						where
							ApplicationSetting.Name = 'VraagInschrijvingAan_ReasonRegistrationName'
						and	ApplicationSetting.AdministrationId = @administrationId
					)

					declare @reasonRegistrationId uniqueidentifier =
					(
						select
							Reason.Id
						from
							Reason
						where
							Reason.Name = @reasonRegistrationName
						and	Reason.ReasonType = 'Registration'
					)

					-- Initiële inschrijvingsstatus ('Lopende aanvraag - persoon niet gecontroleerd')
					declare @initialSubscriptionStatusName varchar(max) =
					(
						select
							ApplicationSetting.Value
						from
							ApplicationSetting
						where
							ApplicationSetting.Name = 'VraagInschrijvingAan_InitieleInschrijvingStatus'
						and	ApplicationSetting.AdministrationId = @administrationId
					)

					declare @initialSubscriptionStatusId uniqueidentifier =
					(
						select
							Status.Id
						from
							Status
						where
							Status.Name = @initialSubscriptionStatusName
					)

					-- Voeg Reden registratie toe aan Contractregel
					update
						ContractDetail
					set
						ContractDetail.ReasonRegistrationId = @reasonRegistrationId,
						ContractDetail.RegistrationDate = getdate()
					where	
						ContractDetail.Id = @registerSubscriptionId

					declare @newAssignedStatusId uniqueidentifier = newid()

					-- Voeg Reden registratie toe aan Contractregel
					-- Verplichte velden via Insert-statement toevoegen (gelijk aan gedrag persistence framework TalvoLix)
					INSERT INTO [dbo].[AssignedStatus]
					VALUES
						(@newAssignedStatusId			-- [Id]
						,''								-- [Note]
						,@initialSubscriptionStatusId	-- [StatusId]
						,null							-- [ReasonId]
						,null							-- [RegisterSubscriptionId]
						,null							-- [AssessmentPeriodId]
						,@currentUser					-- [CreatedById]
						,getdate()						-- [CreatedOn]
						,@currentUser					-- [ModifiedById]
						,getdate()						-- [LastModifiedOn]
						,''								-- [Description]
						,null							-- [StartDate]
						,null							-- [EndDate]
					)

					-- Overige velden in apart Update-statement bijwerken t.b.v. afvuren trigger
					UPDATE
						AssignedStatus
					SET
						AssignedStatus.ReasonId = @reasonRegistrationId,
						AssignedStatus.RegisterSubscriptionId = @registerSubscriptionId,
						AssignedStatus.StartDate = getdate()
					WHERE
						AssignedStatus.Id = @newAssignedStatusId";

				// Keys match the @-variables the batch uses without declaring them; the Id is
				// passed as a string.
				Dictionary<string, object> parameters = new Dictionary<string, object> { { "registerSubscriptionId", registerSubscriptionId }, { "currentUser", (object)currentUser ?? DBNull.Value } };

				SqlHelper.ExecuteSqlStatement(sqlToExecute, parameters);
			}
			catch (Exception e)
			{
				// Any failure is rethrown with the original as the inner exception; the
				// subscription added above is not removed here.
				throw new Exception("Something went wrong while setting initial status and reason registration", e);
			}

			#endregion /Set status and reason registration

			return dto;
		}

		/// <summary>
		/// Same add-then-log sequence as the other add methods, for shop order details.
		/// </summary>
		public async Task<ShopOrderDetailDTO> AddShopOrderDetail(ShopOrderDetailDTO dto)
		{
			dto.InitializeScalarProperties();
			var shopOrderDetailToAdd = Mapper.Map<ShopOrderDetail>(dto);

			await shopOrderDetailRepository.Add(shopOrderDetailToAdd);

			if (Settings.Default.MutationLoggingEnabled)
			{
				var oldShopOrderDetail = new ShopOrderDetail
				{
					Id = shopOrderDetailToAdd.Id
				}; // @NOTICE: As this model doesn't exist yet in DB we can only supply an empty model containing the Id.

				shopOrderDetailToAdd.PropertyMutations.AddRange(
					GenericHelpers.ProcessPropertyMutations(oldShopOrderDetail, shopOrderDetailToAdd));

				mutationLogger.ProcessMutationsForLogging(shopOrderDetailToAdd, Operation.Create, Guid.Empty.ToString(), shopOrderDetailToAdd.Id, null, null);
			}

			return dto;
		}
		#endregion /Create data

		#region Update data
		/// <summary>
		/// Loads the stored row untracked, copies the DTO onto it, and updates it. When logging is
		/// on, the diff is between an untracked snapshot taken before Update and a fresh untracked
		/// read taken after it; the snapshot must come first or both versions would be equal.
		/// </summary>
		public virtual async Task<ContractDetailDTO> UpdateContractDetail(ContractDetailDTO contractDetailDTO)
		{
			var contractDetailFromDb = await contractDetailRepository.GetByIdNoTracking(x => x.Id == contractDetailDTO.Id);

			try
			{
				// The two-argument Map writes the DTO's mapped members onto the loaded entity, so
				// members the mapping leaves out keep their stored values.
				var contractDetailToUpdate = Mapper.Map<ContractDetailDTO, ContractDetail>(contractDetailDTO, contractDetailFromDb);

				ContractDetail oldContractDetail =
					(Mapper.Map<ContractDetail>(contractDetailRepository.GetCurrentContext().ContractDetails.AsNoTracking()
						.FirstOrDefault(x => x.Id == contractDetailDTO.Id))); // Retrieve old, untracked, version of the ContractDetail from the database

				await contractDetailRepository.Update(contractDetailToUpdate);

				if (Settings.Default.MutationLoggingEnabled)
				{
					var currentContractDetail = (Mapper.Map<ContractDetail>(contractDetailRepository.GetCurrentContext().ContractDetails.AsNoTracking()
					.FirstOrDefault(x => x.Id == contractDetailDTO.Id))); // Retrieve new, untracked, version of the ContractDetail from the database

					currentContractDetail.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations(oldContractDetail, currentContractDetail));

					// The mutations are attached to the freshly read version and logged as an
					// Update under the DTO's Id.
					mutationLogger.ProcessMutationsForLogging(currentContractDetail, Operation.Update, Guid.Empty.ToString(), contractDetailDTO.Id, null, null);
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return contractDetailDTO;

		}

		#endregion

		/// <summary>
		/// Reconciles the contract's invoice address and invoice e-mail address with the DTO one at
		/// a time, writing the address table directly and updating the Id fields on the DTO. Each
		/// change is logged when enabled, and the contract is then logged once with its collection
		/// changes.
		/// </summary>
		public virtual async Task UpdateAddresses(ContractDTO dto)
		{
			// Null when no contract has this Id; the loop then replaces it with a mapping of the
			// DTO so ContracteeId is still available for new addresses.
			var contractFromDb = await repository.GetByIdNoTracking(contract => contract.Id == dto.Id) as Contract;
			var contractToUpdate = Mapper.Map<Contract>(dto);

			List<AddressType> addressTypes = await addressTypeRepository.GetAllNoTracking();
			List<Address> addressesFromDb = new List<Address>();

			// Only these two addresses are handled; a null entry, one without DerivedAddressType,
			// or one whose type name is not in AddressType is skipped.
			AddressDTO[] receivedAddresses = new AddressDTO[] { dto.InvoiceAddress, dto.InvoiceEmailAddress };

			foreach (AddressDTO receivedAddress in receivedAddresses)
			{
				if (receivedAddress != null && receivedAddress.DerivedAddressType != null)
				{
					string addressTypeName = receivedAddress.DerivedAddressType;
					if (addressTypes.FirstOrDefault(type => type.Name == addressTypeName) != null)
					{
						Address convertedAddress = Mapper.Map<Address>(receivedAddress);

						Address addressFromDb = null;
						if (contractFromDb != null)
						{
							// "Factuuradres" is compared with the stored InvoiceAddress and
							// "E-mail" with InvoiceEmailAddress; any other known type leaves
							// addressFromDb null, so it can only be added.
							if (addressTypeName == "Factuuradres")
							{
								addressFromDb = contractFromDb.InvoiceAddress;
							}
							else if (addressTypeName == "E-mail")
							{
								addressFromDb = contractFromDb.InvoiceEmailAddress;
							}
						}
						else if (dto != null)
						{
							contractFromDb = Mapper.Map<Contract>(dto);
						}

						bool addressIsInDatabase = addressFromDb != null;
						// Whether the DTO holds an address is judged by its string form being
						// non-empty.
						bool addressIsInDto = !string.IsNullOrEmpty(receivedAddress.ToString());
						Operation operationToExecute = Operation.None;

						// Decision table: stored but empty in the DTO is deleted; filled but not
						// stored is created with a new Guid; stored and filled but different per
						// AreAddressesEqual is updated under the stored Id; anything else leaves
						// Operation.None and nothing is logged.
						if (addressIsInDatabase && !addressIsInDto)
						{
							//Address deleted
							await addressRepository.DeleteById(addressFromDb.Id);

							if (receivedAddress.DerivedAddressType == "Factuuradres")
							{
								// The DTO's Id fields are cleared so the caller sees the address
								// as gone.
								dto.InvoiceAddressId = null;
								dto.InvoiceAddress.Id = Guid.Empty;
							}
							if (receivedAddress.DerivedAddressType == "E-mail")
							{
								dto.InvoiceEmailAddressId = null;
								dto.InvoiceEmailAddress.Id = Guid.Empty;
							}

							operationToExecute = Operation.Delete;
						}
						else if (!addressIsInDatabase && addressIsInDto)
						{
							//Address added
							convertedAddress = HelperMethods.EnrichAddress(convertedAddress, addressTypeName, addressTypes);

							convertedAddress.Id = Guid.NewGuid();
							// New and updated addresses are owned by the contractee party of the
							// contract.
							convertedAddress.PartyId = contractFromDb.ContracteeId;
							convertedAddress.AddressType = null;
							await addressRepository.Add(convertedAddress);

							if (receivedAddress.DerivedAddressType == "Factuuradres")
							{
								// The new Id is written back to the DTO so later saves of the
								// contract point at the added address.
								dto.InvoiceAddressId = convertedAddress.Id;
								dto.InvoiceAddress.Id = convertedAddress.Id;
							}
							if (receivedAddress.DerivedAddressType == "E-mail")
							{
								dto.InvoiceEmailAddressId = convertedAddress.Id;
								dto.InvoiceEmailAddress.Id = convertedAddress.Id;
							}

							operationToExecute = Operation.Create;
						}
						else if (addressIsInDatabase && addressIsInDto
							&& !HelperMethods.AreAddressesEqual(receivedAddress.DerivedAddressType, receivedAddress, addressFromDb))
						{
							//Address updated
							convertedAddress = HelperMethods.EnrichAddress(convertedAddress, addressTypeName, addressTypes);

							convertedAddress.Id = addressFromDb.Id;
							convertedAddress.PartyId = contractFromDb.ContracteeId;
							convertedAddress.AddressType = null;

							await addressRepository.Update(convertedAddress);

							if (receivedAddress.DerivedAddressType == "Factuuradres")
							{
								dto.InvoiceAddressId = convertedAddress.Id;
								dto.InvoiceAddress.Id = convertedAddress.Id;
							}
							if (receivedAddress.DerivedAddressType == "E-mail")
							{
								dto.InvoiceEmailAddressId = convertedAddress.Id;
								dto.InvoiceEmailAddress.Id = convertedAddress.Id;
							}

							operationToExecute = Operation.Update;
						}

						if (operationToExecute != Operation.None && Settings.Default.MutationLoggingEnabled)
						{
							if (operationToExecute == Operation.Create)
							{
								// For a create, an Address holding only the new Id serves as the
								// before version, so every stored field shows as a change.
								addressFromDb = new Address()
								{
									Id = convertedAddress.Id
								};
							}

							Address currentAddressDb;

							if (operationToExecute != Operation.Delete)
							{
								// The after version is re-read untracked; its CreatedOn and
								// CreatedById are copied from the before version so those two are
								// left out of the diff.
								currentAddressDb = (Mapper.Map<Address>(repository.GetCurrentContext().Address.AsNoTracking()
									.FirstOrDefault(x => x.Id == addressFromDb.Id)));

								currentAddressDb.CreatedOn = addressFromDb.CreatedOn;
								currentAddressDb.CreatedById = addressFromDb.CreatedById;
							}
							else
							{
								// For a delete the after version holds only the Id, so every field
								// of the removed address shows as a change.
								currentAddressDb = new Address
								{
									Id = addressFromDb.Id
								};
							}

							// The mutations are attached to the before version but logged under
							// the after version's Id, which is the same address in all three
							// cases.
							addressFromDb.PropertyMutations.AddRange(
								GenericHelpers.ProcessPropertyMutations(addressFromDb, currentAddressDb));

							mutationLogger.ProcessMutationsForLogging(addressFromDb, operationToExecute, Guid.Empty.ToString(), currentAddressDb.Id, null, null);
						}
					}
				}
			}

			// After both addresses, the contract is re-read untracked and its collections are
			// compared with contractFromDb, the version loaded at the start or mapped from the
			// DTO.
			if (Settings.Default.MutationLoggingEnabled)
			{
				var currentContractDb = (Mapper.Map<Contract>(repository.GetCurrentContext().Contracts.AsNoTracking()
					.FirstOrDefault(x => x.Id == dto.Id)));

				currentContractDb.CollectionMutations.AddRange(GenericHelpers.ProcessCollectionMutations(contractFromDb, currentContractDb));

				mutationLogger.ProcessMutationsForLogging(currentContractDb, Operation.Update, Guid.Empty.ToString(), dto.Id, null, null);
			}
		}
	}
}
