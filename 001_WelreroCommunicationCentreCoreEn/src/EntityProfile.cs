/*
 * Declares the AutoMapper mappings between the persistence entities and their DTOs, all registered
 * in one constructor so that adding this profile to a mapper configuration makes every map
 * available at once. Most entity types get a plain two-way map by matching member names. The rest
 * override single members: they flatten nested objects, pick typed addresses out of a party's
 * address list by address-type name, or build address element collections through helper methods
 * of this class. Several DTO-to-entity maps skip null source members, so mapping onto an existing
 * entity keeps the values the DTO leaves empty.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;
using System;
using System.Data;
using System.Linq;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
	[ExcludeFromCodeCoverage]
	public partial class EntityProfile : Profile
	{
		/// <summary>
		/// Only registers maps; nothing is converted until a mapper built from this profile is
		/// asked to map. Each CreateMap call adds a map for one source/destination pair, and
		/// ReverseMap adds the opposite direction from the same member matches.
		/// </summary>
		public EntityProfile()
		{
			// DateTime.MinValue is treated as "no date" and becomes null in any nullable target,
			// so a default DateTime never shows up as a real date in a DTO.
			CreateMap<DateTime, DateTime?>().ConvertUsing(d => d == DateTime.MinValue ? (DateTime?)null : d);
			// Reverse of the rule above: null becomes DateTime.MinValue, so null -> MinValue ->
			// null survives a round trip. A real MinValue date cannot be told apart from a missing
			// one.
			CreateMap<DateTime?, DateTime>().ConvertUsing(d => d.HasValue ? d.Value : DateTime.MinValue);
			CreateMap<Administration, AdministrationDTO>().ReverseMap();
			// The group navigation is not filled when an ApplicationSetting is mapped to its DTO.
			CreateMap<ApplicationSetting, ApplicationSettingDTO>()
				.ForMember(x => x.ApplicationSettingGroup, opt => opt.Ignore())
				.ReverseMap();
			CreateMap<ApplicationSettingGroup, ApplicationSettingGroupDTO>()
				.ReverseMap();
			CreateMap<MailingDetail, MailingDetailDTO>().ReverseMap();
			CreateMap<Message, MessageDTO>().ReverseMap();
			CreateMap<MessageType, MessageTypeDTO>().ReverseMap();
			CreateMap<PageDefinition, PageDefinitionDTO>().ReverseMap();
			CreateMap<Participant, ParticipantDTO>().ReverseMap();

			// The ForMember calls after ReverseMap configure the PartyDTO-to-Party direction. Each
			// characteristic value is rebuilt as a new CharacteristicValue with only Id,
			// CharacteristicDefinitionId (taken from cv.Definition.Id) and ActualValue set; every
			// other member of the new value is left at its default.
			CreateMap<Party, PartyDTO>().ReverseMap()
				.ForMember(dest => dest.CharacteristicValues,
					opt => opt.MapFrom(src => src.CharacteristicValues.Select(cv =>
						new CharacteristicValue
						{
							Id = cv.Id,
							CharacteristicDefinitionId = cv.Definition.Id,
							ActualValue = cv.ActualValue
						}).ToList()))
				.ForMember(dest => dest.ExternalSupplierParties,
					opt => opt.MapFrom(src => src.ExternalSupplierParties))
				.ForMember(dest => dest.FlexObjects,
					opt => opt.MapFrom(src => src.FlexObjects));

			// The ForMember calls after ReverseMap configure the Party-to-PartyLiteDTO direction.
			// Each typed address is looked up by exact, case-sensitive AddressType.Name with
			// SingleOrDefault: no match gives null, and two addresses of the same type make
			// SingleOrDefault throw InvalidOperationException. So a party may hold at most one
			// address of each listed type.
			CreateMap<PartyLiteDTO, Party>().ReverseMap()
				.ForMember(d => d.ImageBase64, opt => opt.MapFrom(src => HelperMethods.ImageToBase64(src.Image)))
				.ForMember(d => d.PostalAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Postadres")))
				.ForMember(d => d.InvoiceAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Factuuradres")))
				.ForMember(d => d.PhoneNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Telefoon")))
				.ForMember(d => d.CellNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Mobiel")))
				.ForMember(d => d.FaxNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Fax")))
				.ForMember(d => d.EmailAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "E-mail")))
				.ForMember(d => d.Facebook, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Facebook")))
				.ForMember(d => d.Instagram, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Instagram")))
				.ForMember(d => d.LinkedIn, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "LinkedIn")))
				.ForMember(d => d.Twitter, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Twitter")))
				.ForMember(d => d.Website, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Website")));
			
			CreateMap<SubsetDefinition, SubsetDefinitionDTO>().ReverseMap();
			CreateMap<UserPageAuthorization, UserPageAuthorizationDTO>().ReverseMap();

			// Reads each member from the DataRow column of the same name through the string
			// indexer. That indexer throws ArgumentException when the column is missing, so the
			// source table must contain all nine columns.
			CreateMap<DataRow, PageDefinitionDTO>()
				.ForMember(d => d.Id, opt => opt.MapFrom(src => src["Id"]))
				.ForMember(d => d.Name, opt => opt.MapFrom(src => src["Name"]))
				.ForMember(d => d.Type, opt => opt.MapFrom(src => src["Type"]))
				.ForMember(d => d.Url, opt => opt.MapFrom(src => src["Url"]))
				.ForMember(d => d.Description, opt => opt.MapFrom(src => src["Description"]))
				.ForMember(d => d.CreatedById, opt => opt.MapFrom(src => src["CreatedById"]))
				.ForMember(d => d.CreatedOn, opt => opt.MapFrom(src => src["CreatedOn"]))
				.ForMember(d => d.ModifiedById, opt => opt.MapFrom(src => src["ModifiedById"]))
				.ForMember(d => d.LastModifiedOn, opt => opt.MapFrom(src => src["LastModifiedOn"]))
				;
			// One Address entity can map to three DTO shapes. Each shape reads its values from the
			// AddressElements collection by a string key through GetStringAttribute, and
			// DerivedAddressType copies the address type's name.
			CreateMap<Address, DigitalAddressDTO>()
				.ForMember(d => d.Address, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "value")))
				.ForMember(d => d.DerivedAddressType, opt => opt.MapFrom(src => src.AddressType.Name));
			// Country code, area code and subscriber number come from three separate element keys
			// of the same Address.
			CreateMap<Address, PhoneNumberDTO>()
				.ForMember(d => d.CountryCode, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Landnummer")))
				.ForMember(d => d.AreaCode, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Netnummer")))
				.ForMember(d => d.Number, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Abonneenummer")))
				.ForMember(d => d.DerivedAddressType, opt => opt.MapFrom(src => src.AddressType.Name));
			// Every postal field is its own keyed element; the keys must match the element names
			// stored with the address for the value to be found.
			CreateMap<Address, PhysicalAddressDTO>()
				.ForMember(d => d.AdditionalAddressRow, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "ExtraAdresregel")))
				.ForMember(d => d.OrganizationName, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Organisatienaam")))
				.ForMember(d => d.Attn, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "TerAttentieVan")))
				.ForMember(d => d.StreetName, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Straatnaam")))
				.ForMember(d => d.Number, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Huisnummer")))
				.ForMember(d => d.Annex, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Toevoeging")))
				.ForMember(d => d.PostalCode, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Postcode")))
				.ForMember(d => d.Place, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Plaats")))
				.ForMember(d => d.Country, opt => opt.MapFrom(src => GetStringAttribute(src.AddressElements, "Land")))
				.ForMember(d => d.DerivedAddressType, opt => opt.MapFrom(src => src.AddressType.Name));

			// Reverse direction: AddressTypeId is copied from the DTO's AddressType.Id, and the
			// element collection is rebuilt from the DTO by SetDigitalAddressElements instead of
			// by member matching.
			CreateMap<DigitalAddressDTO, Address>()
				.ForMember(d => d.AddressTypeId, opt => opt.MapFrom(src => src.AddressType.Id))
				.ForMember(d => d.AddressElements, opt => opt.MapFrom(src => SetDigitalAddressElements(src)));
			// Same pattern for phone numbers, with the elements built by SetPhoneAddressElements.
			CreateMap<PhoneNumberDTO, Address>()
				.ForMember(d => d.AddressTypeId, opt => opt.MapFrom(src => src.AddressType.Id))
				.ForMember(d => d.AddressElements, opt => opt.MapFrom(src => SetPhoneAddressElements(src)));
			// Same pattern for physical addresses, with the elements built by SetAddressElements.
			CreateMap<PhysicalAddressDTO, Address>()
				.ForMember(d => d.AddressTypeId, opt => opt.MapFrom(src => src.AddressType.Id))
				.ForMember(d => d.AddressElements, opt => opt.MapFrom(src => SetAddressElements(src)));

			// The mutation-tracking collections of the entity are never set from a DTO.
			CreateMap<ApplicationSettingDTO, ApplicationSetting>()
				.ForMember(dest => dest.PropertyMutations, opt => opt.Ignore())
				.ForMember(dest => dest.CollectionMutations, opt => opt.Ignore());

			// BusinessObjectClassification is a link around a Classification. The DTO is flattened
			// so that its Id and every other field come from the wrapped Classification, not from
			// the link object itself.
			CreateMap<BusinessObjectClassification, ClassificationDTO>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Classification.Id))
				.ForMember(dest => dest.Abbreviation, opt => opt.MapFrom(src => src.Classification.Abbreviation))
				.ForMember(dest => dest.IsAssignable, opt => opt.MapFrom(src => src.Classification.IsAssignable))
				.ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Classification.Name))
				.ForMember(dest => dest.SelfService, opt => opt.MapFrom(src => src.Classification.SelfService))
				.ForMember(dest => dest.Targets, opt => opt.MapFrom(src => src.Classification.Targets))
				.ForMember(dest => dest.Children, opt => opt.MapFrom(src => src.Classification.Children))
				.ForMember(dest => dest.Parent, opt => opt.MapFrom(src => src.Classification.Parent))
				.ForMember(dest => dest.Administration, opt => opt.MapFrom(src => src.Classification.Administration))
				.ForMember(dest => dest.CreatedById, opt => opt.MapFrom(src => src.Classification.CreatedById))
				.ForMember(dest => dest.CreatedOn, opt => opt.MapFrom(src => src.Classification.CreatedOn))
				.ForMember(dest => dest.ModifiedById, opt => opt.MapFrom(src => src.Classification.ModifiedById))
				.ForMember(dest => dest.LastModifiedOn, opt => opt.MapFrom(src => src.Classification.LastModifiedOn));

			// Reverse of the flattening: the whole DTO is mapped into the Classification member
			// through the ClassificationDTO-to-Classification map declared below.
			CreateMap<ClassificationDTO, BusinessObjectClassification>()
				.ForMember(dest => dest.Classification, opt => opt.MapFrom(src => src));

			CreateMap<CharacteristicChoiceDefinition, CharacteristicChoiceDefinitionDTO>()
				.ForMember(d => d.Definition, opt => opt.MapFrom(src => src.Definition));

			// Choices are configured by the MapCharacteristicChoices method, which receives the
			// member options instead of a MapFrom lambda.
			CreateMap<CharacteristicDefinition, CharacteristicDefinitionDTO>()
				.ForMember(d => d.DependantFromCharacteristic, opt => opt.MapFrom(src => src.DependantFromCharacteristic))
				.ForMember(d => d.CharacteristicGroup, opt => opt.MapFrom(src => src.CharacteristicGroup))
				.ForMember(d => d.Choices, MapCharacteristicChoices);
			CreateMap<CharacteristicGroup, CharacteristicGroupDTO>();

			// MaxDepth(1) stops nested CharacteristicValue objects from being expanded past the
			// first level. FlexObject and Party are ignored so that a value does not map back into
			// its owner.
			CreateMap<CharacteristicValue, CharacteristicValueDTO>()
				.MaxDepth(1)
				.ForMember(d => d.Definition, opt => opt.MapFrom(src => src.Definition))
				.ForMember(d => d.Description, opt => opt.MapFrom(src => src.Description))
				.ForMember(d => d.FlexObject, opt => opt.Ignore())
				.ForMember(d => d.Party, opt => opt.Ignore())
				;

			CreateMap<CharacteristicChoiceDefinitionDTO, CharacteristicChoiceDefinition>()
				.ForMember(d => d.Definition, opt => opt.MapFrom(src => src.Definition));

			CreateMap<CharacteristicDefinitionDTO, CharacteristicDefinition>()
				.ForMember(d => d.DependantFromCharacteristic, opt => opt.MapFrom(src => src.DependantFromCharacteristic))
				.ForMember(d => d.CharacteristicGroup, opt => opt.MapFrom(src => src.CharacteristicGroup));
			CreateMap<CharacteristicGroupDTO, CharacteristicGroup>();

			// The foreign key CharacteristicDefinitionId is taken from Definition.Id, so the DTO
			// must carry a Definition for the key to be set.
			CreateMap<CharacteristicValueDTO, CharacteristicValue>()
				.ForMember(d => d.CharacteristicDefinitionId, opt => opt.MapFrom(src => src.Definition.Id))
				.ForMember(d => d.Definition, opt => opt.MapFrom(src => src.Definition))
				.ForMember(d => d.Description, opt => opt.MapFrom(src => src.Description))
				;

			// Parent is followed up to four levels by MaxDepth(4), while Children are never mapped
			// in this direction, so a classification tree is only walked upward.
			CreateMap<Classification, ClassificationDTO>()
				.MaxDepth(4)
				.ForMember(d => d.Parent, opt => opt.MapFrom(src => src.Parent))
				.ForMember(d => d.Children, opt => opt.Ignore())
				.ForMember(d => d.Administration, opt => opt.MapFrom(src => src.Administration));
			// Description, the date range and Children are not taken from the DTO when it is
			// mapped to a Classification.
			CreateMap<ClassificationDTO, Classification>()
				.ForMember(d => d.Description, dest => dest.Ignore())
				.ForMember(d => d.StartDate, dest => dest.Ignore())
				.ForMember(d => d.EndDate, dest => dest.Ignore())
				.ForMember(d => d.Children, dest => dest.Ignore());

			// Message and Product are not set when a DocumentDTO is mapped to a Document.
			CreateMap<DocumentDTO, Document>()
				.ForMember(x => x.Message, opt => opt.Ignore())
				.ForMember(x => x.Product, opt => opt.Ignore());

			CreateMap<Contract, ContractDTO>();

			// The condition runs for every member: a null source member is skipped, so when
			// mapping onto an existing Contract a null in the DTO keeps the stored value.
			// Value-type members are never null and are always copied.
			CreateMap<ContractDTO, Contract>()
				.ForAllMembers(opts => opts.Condition((src, dest, srcMember) => { return srcMember != null;}));

			// Administrations come from the contractee of the parent contract, and the contract's
			// Id and ContracteeId are flattened into ContractId and ContractPartyId.
			CreateMap<ContractDetail, ContractDetailDTO>()
				.ForMember(m => m.Administrations, opt => opt.MapFrom(src => src.Contract.Contractee.Administrations))
				.ForMember(m => m.ContractId, opt => opt.MapFrom(src => src.Contract.Id))
				.ForMember(m => m.ContractPartyId, opt => opt.MapFrom(src => src.Contract.ContracteeId))
				.ForMember(m => m.Contract, opt => opt.Ignore())
				.ForMember(m => m.CharacteristicValues, opt => opt.Ignore());

			// Contract is never written from the DTO, and all other members follow the same
			// skip-on-null rule as ContractDTO.
			CreateMap<ContractDetailDTO, ContractDetail>()
				.ForMember(m => m.Contract, opt => opt.Ignore())
				.ForAllMembers(opts => opts.Condition((src, dest, srcMember) => { return srcMember != null; }));

			// RegisterId and RegisterName are flattened from Register. AssessmentPeriod and
			// AssignedStatus are configured by the MapCurrentAssessmentPeriod and
			// MapCurrentAssignedStatus methods.
			CreateMap<RegisterSubscription, RegisterSubscriptionDTO>()
				.ForMember(m => m.RegisterId, opt => opt.MapFrom(src => src.Register.Id))
				.ForMember(m => m.RegisterName, opt => opt.MapFrom(src => src.Register.Name))
				.ForMember(m => m.AssessmentPeriod, MapCurrentAssessmentPeriod)
				.ForMember(m => m.AssignedStatus, MapCurrentAssignedStatus);

			CreateMap<RegisterSubscriptionDTO, RegisterSubscription>();

			CreateMap<AssessmentPeriod, AssessmentPeriodDTO>();

			CreateMap<AssessmentPeriodDTO, AssessmentPeriod>();

			CreateMap<AssignedStatus, AssignedStatusDTO>();

			CreateMap<AssignedStatusDTO, AssignedStatus>();

			CreateMap<Status, StatusDTO>();

			CreateMap<StatusDTO, Status>();

			// Administrations come from the order's contract contractee, the same path
			// ContractDetail uses. ShopProduct is left unset.
			CreateMap<ShopOrderDetail, ShopOrderDetailDTO>()
				.ForMember(m => m.Administrations, opt => opt.MapFrom(src => src.Contract.Contractee.Administrations))
				.ForMember(m => m.ShopProduct, opt => opt.Ignore());

			CreateMap<ShopOrderDetailDTO, ShopOrderDetail>();

			CreateMap<ExternalSupplierParty, ExternalSupplierPartyDTO>();

			CreateMap<ExternalSupplierPartyDTO, ExternalSupplierParty>();

			CreateMap<FlexObjectType, FlexObjectTypeDTO>().ReverseMap();

			// Classifications are mapped explicitly, and Parties are left unset in the DTO.
			CreateMap<FlexObject, FlexObjectDTO>()
				.ForMember(dest => dest.Classifications,
					opt => opt.MapFrom(src => src.Classifications))
				.ForMember(dest => dest.Parties,
					opt => opt.Ignore());

			// Null source members are skipped, so a partial FlexObjectDTO can be mapped onto an
			// existing FlexObject without clearing its other fields.
			CreateMap<FlexObjectDTO, FlexObject>()
				.ForAllMembers(opts => opts.Condition((src, dest, srcMember) => { return srcMember != null; }));

			CreateMap<Image, ImageDTO>().ReverseMap();
			CreateMap<ImageDTO, Image>().ReverseMap();

			// ShopProduct is not mapped from Inventory to InventoryDTO.
			CreateMap<Inventory, InventoryDTO>()
				.ForMember(m => m.ShopProduct, opt => opt.Ignore());
			CreateMap<InventoryDTO, Inventory>();

			// Invoice details are mapped explicitly, so each InvoiceDetail goes through the
			// InvoiceDetail map below.
			CreateMap<Invoice, InvoiceDTO>()
					.ForMember(m => m.InvoiceDetails, opt => opt.MapFrom(src => src.InvoiceDetails));

			CreateMap<InvoiceDTO, Invoice>()
				.ForMember(dest => dest.PropertyMutations, opt => opt.Ignore())
				.ForMember(dest => dest.CollectionMutations, opt => opt.Ignore());

			// The audit fields and EndDate stay unset in InvoiceDetailDTO.
			CreateMap<InvoiceDetail, InvoiceDetailDTO>()
				.ForMember(m => m.CreatedById, opt => opt.Ignore())
				.ForMember(m => m.CreatedOn, opt => opt.Ignore())
				.ForMember(m => m.EndDate, opt => opt.Ignore())
				.ForMember(m => m.ModifiedById, opt => opt.Ignore())
				.ForMember(m => m.LastModifiedOn, opt => opt.Ignore());

			// The mutation-tracking collections are never set from an InvoiceDetailDTO.
			CreateMap<InvoiceDetailDTO, InvoiceDetail>()
				.ForMember(dest => dest.PropertyMutations, opt => opt.Ignore())
				.ForMember(dest => dest.CollectionMutations, opt => opt.Ignore());

			// Qualified as Models.LogMutation to pick the model type of that name.
			CreateMap<Models.LogMutation, LogMutationDTO>().ReverseMap();

			// Contract is not mapped from Membership to MembershipDTO.
			CreateMap<Membership, MembershipDTO>()
				.ForMember(c => c.Contract, opt => opt.Ignore())
				.ReverseMap();

			// A null source member is skipped when a MembershipDTO is mapped to a Membership, so
			// existing values stay in place.
			CreateMap<MembershipDTO, Membership>().ForAllMembers(opts => opts.Condition((src, membership, srcMember) => srcMember != null));

			// ProductCategory is ignored only in the DTO-to-entity direction, because the
			// ForMember follows ReverseMap.
			CreateMap<MembershipType, MembershipTypeDTO>().ReverseMap().ForMember(d => d.ProductCategory, opt => opt.Ignore());

			// Uses the same single-address-per-type lookup as the party maps, so duplicate address
			// types throw here too. DepartmentName is flattened from Department, and Image is left
			// unset.
			CreateMap<Employee, EmployeeDTO>()
				.ForMember(d => d.PostalAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Postadres")))
				.ForMember(d => d.InvoiceAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Factuuradres")))
				.ForMember(d => d.PhoneNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Telefoon")))
				.ForMember(d => d.CellNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Mobiel")))
				.ForMember(d => d.FaxNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Fax")))
				.ForMember(d => d.EmailAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "E-mail")))
				.ForMember(d => d.Facebook, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Facebook")))
				.ForMember(d => d.Instagram, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Instagram")))
				.ForMember(d => d.LinkedIn, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "LinkedIn")))
				.ForMember(d => d.Twitter, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Twitter")))
				.ForMember(d => d.Website, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Website")))
				.ForMember(d => d.Person, opt => opt.MapFrom(src => src.Person))
				.ForMember(d => d.Image, opt => opt.Ignore())
				.ForMember(d => d.DepartmentName, opt => opt.MapFrom(src => src.Department.Name))
				.ForMember(d => d.Organization, opt => opt.MapFrom(src => src.Organization))
				;

			CreateMap<Group, GroupDTO>().ReverseMap();
			CreateMap<GroupDTO, Group>().ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

			// DefaultEmployment is computed by GetDefaultEmployment from the whole Person. The
			// typed addresses use the same SingleOrDefault lookup by type name.
			CreateMap<Person, PersonDTO>()
				.ForMember(d => d.DefaultEmployment, opt => opt.MapFrom(src => GetDefaultEmployment(src)))
				.ForMember(d => d.PostalAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Postadres")))
				.ForMember(d => d.InvoiceAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Factuuradres")))
				.ForMember(d => d.PhoneNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Telefoon")))
				.ForMember(d => d.CellNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Mobiel")))
				.ForMember(d => d.FaxNumber, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Fax")))
				.ForMember(d => d.EmailAddress, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "E-mail")))
				.ForMember(d => d.Facebook, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Facebook")))
				.ForMember(d => d.Instagram, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Instagram")))
				.ForMember(d => d.LinkedIn, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "LinkedIn")))
				.ForMember(d => d.Twitter, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Twitter")))
				.ForMember(d => d.Website, opt => opt.MapFrom(src => src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Website")));
			// Organizations also get a visiting address, but unlike Person and Employee there is
			// no Instagram mapping here.
			CreateMap<Organization, OrganizationDTO>()
				.ForMember(d => d.VisitingAddress, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Bezoekadres")))
				.ForMember(d => d.PostalAddress, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Postadres")))
				.ForMember(d => d.InvoiceAddress, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Factuuradres")))
				.ForMember(d => d.PhoneNumber, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Telefoon")))
				.ForMember(d => d.CellNumber, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Mobiel")))
				.ForMember(d => d.FaxNumber, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Fax")))
				.ForMember(d => d.EmailAddress, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "E-mail")))
				.ForMember(d => d.Facebook, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Facebook")))
				.ForMember(d => d.LinkedIn, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "LinkedIn")))
				.ForMember(d => d.Twitter, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Twitter")))
				.ForMember(d => d.Website, opt => opt.MapFrom(src => 
					src.Addresses.SingleOrDefault(a => a.AddressType.Name == "Website")));

			// These entity members are never written from the DTO, and every remaining null source
			// member is skipped.
			CreateMap<EmployeeDTO, Employee>()
				.ForMember(dest => dest.TimeReportingEmployeeDetailsId, opt => opt.Ignore())
				.ForMember(x => x.DepartmentId, opt => opt.Ignore())
				.ForMember(x => x.InternalAddress, opt => opt.Ignore())
				.ForMember(dest => dest.Image, opt => opt.Ignore())
				.ForMember(x => x.Remark, opt => opt.Ignore())
				.ForMember(dest => dest.ExternalSupplierParties, opt => opt.Ignore())
				.ForMember(dest => dest.PropertyMutations, opt => opt.Ignore())
				.ForMember(dest => dest.CollectionMutations, opt => opt.Ignore())
				.ForAllMembers(opts => opts.Condition((src, membership, srcMember) => srcMember != null));

			// Image is copied only when the DTO has one, and Employments and
			// ExternalSupplierParties are never written from the DTO.
			CreateMap<PersonDTO, Person>()
				.ForMember(dest => dest.Image, opt => opt.Condition(src => src.Image != null))
				.ForMember(dest => dest.Employments, src => src.Ignore())
				.ForMember(dest => dest.ExternalSupplierParties, src => src.Ignore())
				.AfterMap((src, dest) =>
				{
					// Runs after the member mapping. Because the member condition skipped a null
					// Image, the image is cleared here instead, so a DTO with no image removes the
					// entity's image. Example: an existing Person with an image mapped from a DTO
					// whose Image is null ends with Image null.
					if (src.Image == null)
					{
						dest.Image = null;
					}
				})
				.ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

			// Same image handling as Person. Employees and ExternalSupplierParties are not written
			// from the DTO.
			CreateMap<OrganizationDTO, Organization>()
				.ForMember(dest => dest.Image, opt => opt.Condition(src => src.Image != null))
				.ForMember(dest => dest.Employees, src => src.Ignore())
				.ForMember(dest => dest.ExternalSupplierParties, src => src.Ignore())
				.AfterMap((src, dest) =>
				{
					// Clears the organization image when the DTO sends none, since the conditional
					// member mapping left the old value in place.
					if (src.Image == null)
					{
						dest.Image = null;
					}
				})
				.ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

			// Unlike Person and Organization there is no AfterMap here, so a null Image in the DTO
			// leaves the existing party image unchanged.
			CreateMap<PartyDTO, Party>()
				.ForMember(dest => dest.CharacteristicValues, opt =>
				{
					// Characteristic values go through the CharacteristicValueDTO map, which also
					// sets CharacteristicDefinitionId from each Definition.
					opt.MapFrom(s => s.CharacteristicValues);
				})
				.ForMember(dest => dest.ExternalSupplierParties, opt => opt.Ignore())
				.ForMember(dest => dest.Image, opt => opt.Condition(src => src.Image != null));

			CreateMap<Register, RegisterDTO>().ReverseMap();
			// LocationString is built by FormatLocationString from the location party and the
			// free-text location. The capacity flag compares the participant count with
			// MaximumParticipants: 10 participants with a maximum of 10 gives true, 9 gives false.
			CreateMap<Meeting, MeetingDTO>()
				.ForMember(m => m.LocationString, opt => opt.MapFrom(src => FormatLocationString(src.LocationParty, src.LocationString)))
				.ForMember(m => m.MaximumAmountOfParticipantsReached, opt => opt.MapFrom(src =>
				src.Participants.Count() >= src.MaximumParticipants))
				.ForMember(m => m.Participants, opt => opt.MapFrom(src => src.Participants));

			CreateMap<MeetingDTO, Meeting>();
			CreateMap<ParticipantDTO, Participant>().ReverseMap();

			// ContactPerson and Supplier are left unset in the DTO.
			CreateMap<PurchaseOrder, PurchaseOrderDTO>()
				.ForMember(m => m.ContactPerson, opt => opt.Ignore())
				.ForMember(m => m.Supplier, opt => opt.Ignore());
			// ProductCategoryName is flattened from ProductCategory.Name.
			CreateMap<Product, ProductDTO>()
				.ForMember(m => m.ProductCategoryName, opt => opt.MapFrom(src => src.ProductCategory.Name));

			CreateMap<ProductDTO, Product>();
			// ContactPerson is left unset in the DTO.
			CreateMap<ShopProduct, ShopProductDTO>()
				.ForMember(m => m.ContactPerson, opt => opt.Ignore());
			CreateMap<ShopProductDTO, ShopProduct>();
			CreateMap<Role, RoleDTO>();
			// Employees is never written from a RoleDTO.
			CreateMap<RoleDTO, Role>()
				.ForMember(src => src.Employees, opt => opt.Ignore());

			// Fields are sorted by Position on the way to the DTO, so the DTO list is always in
			// position order whatever order they are stored in.
			CreateMap<WelreroPartDefinition, WelreroPartDefinitionDTO>()
				.ForMember(m => m.Fields, opt => opt.MapFrom(src => src.Fields.OrderBy(fld => fld.Position)))
				.ReverseMap();

			// DataType is stored as a bare type name. Prefixing "System." and calling Type.GetType
			// turns, for example, "Int32" into System.Int32, and a name that cannot be resolved
			// gives null. The reverse map stores Type.Name, which gives "Int32" again and drops
			// the namespace.
			CreateMap<WelreroPartField, WelreroPartFieldDTO>()
				.ForMember(m => m.DataType, opt => opt.MapFrom(src => Type.GetType("System." + src.DataType)))
				.ForMember(m => m.ControlType, opt => opt.MapFrom(src => src.ControlType))
				.ReverseMap()
				.ForMember(m => m.DataType, opt => opt.MapFrom(src => src.DataType.Name));

			// A flat paging row: department, surname, organization and role names are read from
			// the navigation objects.
			CreateMap<Employee, EmployeePagedDTO>()
				.ForMember(d => d.DepartmentName, opt => opt.MapFrom(src => src.Department.Name))
				.ForMember(d => d.Surname, opt => opt.MapFrom(src => src.Person.Surname))
				.ForMember(d => d.Organization, opt => opt.MapFrom(src => src.Organization.Name))
				.ForMember(d => d.Role, opt => opt.MapFrom(src => src.Role.Name))
				;
			
			// MaxDepth(2) limits nesting inside the collections. ForPath fills the classification
			// and characteristic-value collections from the FlexObject's own collections, and
			// OrganizationIds is left unset.
			CreateMap<FlexObject, FlexObjectPagedDTO>()
				.MaxDepth(2)
				.ForMember(d => d.Name, opt => opt.MapFrom(src => src.Name))
				.ForMember(d => d.FlexObjectTypeName, opt => opt.MapFrom(src => src.FlexObjectType.Name))
				.ForPath(d => d.FlexObjectClassifications, opt => opt.MapFrom(src => src.Classifications))
				.ForPath(d => d.FlexObjectCharacteristicValues, opt => opt.MapFrom(src => src.CharacteristicValues))
				.ForMember(d => d.OrganizationIds, opt => opt.Ignore());

			// MaxDepth(3) caps how deep nested objects are expanded for the paged group DTO.
			CreateMap<Group, GroupPagedDTO>()
				.MaxDepth(3);

			// The member is the linked Party, and Organization is derived from that party by
			// GetOrganization, all within a nesting depth of three.
			CreateMap<GroupMembership, GroupMembershipPagedDTO>()
				.MaxDepth(3)
				.ForMember(gm => gm.Member, opt => opt.MapFrom(src => src.Party))
				.ForMember(gm => gm.Role, opt => opt.MapFrom(src => src.Role))
				.ForMember(gm => gm.Organization, opt => opt.MapFrom(src => GetOrganization(src.Party)));

			// Uses the same location formatting as the full MeetingDTO map.
			CreateMap<Meeting, MeetingPagedDTO>()
				.ForMember(m => m.LocationString, opt => opt.MapFrom(src => FormatLocationString(src.LocationParty, src.LocationString)));

			// Contract is left out of the paged membership DTO as well.
			CreateMap<Membership, MembershipPagedDTO>()
				.ForMember(c => c.Contract, opt => opt.Ignore());

			CreateMap<Register, RegisterPagedDTO>();

			// The message type is reduced to its name.
			CreateMap<Message, MessagePagedDTO>()
				.ForMember(m => m.MessageType, opt => opt.MapFrom(src => src.MessageType.Name));

			// Organization and Person paged DTOs rely on name matching only, with no member
			// overrides.
			CreateMap<Organization, OrganizationPagedDTO>()
				;

			CreateMap<Person, PersonPagedDTO>()
				;
		}
	}
}
