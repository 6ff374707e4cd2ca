/*
 * An AutoMapper profile that turns entity models into DTOs for reading from the database. For
 * Person and Organization, each contact or address property on the DTO is filled by picking one
 * entry from the entity's Addresses collection by its AddressType name. Part definitions get their
 * fields sorted by Position. A part field's ValueType is resolved at runtime from its DataType
 * text. FlexObject becomes a paged DTO that carries only the ids of its parties. Any member not
 * configured here is left to AutoMapper's name-based convention mapping. The profile is named
 * after the class unless a subclass passes another name through the protected constructor.
 */
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
    /// <summary>
    /// Profile for mapping properties to be read from the db
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EntityProfile : Profile
    {
        /// <summary>
        /// Public parameterless constructor
        /// </summary>
        public EntityProfile() : this(GetProfileName())
        {
        }

        /// <summary>
        /// Custom Profile Constructor
        /// </summary>
        /// <param name="profileName"></param>
        protected EntityProfile(string profileName) : base(profileName)
        {
            // Each contact property takes the first address, in collection order, whose
            // AddressType.Name exactly equals the given string; later duplicates of the same type
            // are ignored. The match is case-sensitive, and FirstOrDefault yields null when
            // nothing matches. For example, a person whose addresses are a "Telefoon" entry and
            // two "E-mail" entries gets that Telefoon entry as Telephone and the first E-mail
            // entry as EmailAddress. MobilePhone stays null because no "Mobiel" entry exists. This
            // map fills Instagram, while the Organization map fills Facebook instead.
            CreateMap<Person, PersonDTO>()
                .ForMember(pdto => pdto.Prefixes, opt => opt.MapFrom(src => src.Prefixes))
                .ForMember(pdto => pdto.Suffixes, opt => opt.MapFrom(src => src.Suffixes))
                .ForMember(pdto => pdto.Telephone,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Telefoon")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.MobilePhone,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Mobiel")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Fax,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Fax")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.EmailAddress,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "E-mail")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Instagram,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Instagram")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.LinkedIn,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "LinkedIn")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Twitter,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Twitter")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Website,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Website")
                        .FirstOrDefault()));

            // Uses the same first-match-by-type-name rule as the Person map. It adds three
            // location entries, "Bezoekadres", "Postadres" and "Factuuradres", which feed
            // VisitingAddress, PostalAddress and BillingAddress.
            CreateMap<Organization, OrganizationDTO>()
                .ForMember(pdto => pdto.VisitingAddress,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Bezoekadres")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.PostalAddress,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Postadres")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.BillingAddress,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Factuuradres")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Telephone,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Telefoon")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.MobilePhone,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Mobiel")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Fax,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Fax")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.EmailAddress,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "E-mail")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Facebook,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Facebook")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.LinkedIn,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "LinkedIn")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Twitter,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Twitter")
                        .FirstOrDefault()))
                .ForMember(pdto => pdto.Website,
                    opt => opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Website")
                        .FirstOrDefault()));

            // Fields are sorted ascending by Position before mapping. OrderBy is stable, so fields
            // that share a Position keep their source order.
            CreateMap<WelreroPartDefinition, WelreroPartDefinitionDTO>()
                .ForMember(pdto => pdto.Fields, opt => opt.MapFrom(src => src.Fields.OrderBy(fld => fld.Position)));

            // The type name is built by prefixing "System.". For example, DataType "Int32"
            // resolves to System.Int32. A name that does not resolve makes Type.GetType return
            // null, which leaves ValueType null.
            CreateMap<WelreroPartField, WelreroPartFieldDTO>()
                .ForMember(pdto => pdto.ValueType,
                    opt => opt.MapFrom(src => Type.GetType("System." + src.DataType)));


            // PartyIds receives only the Id of each party, not the party objects themselves.
            CreateMap<FlexObject,FlexObjectPagedDTO>().ForMember(pdto => pdto.PartyIds,
                opt => opt.MapFrom(src => src.Parties.Select(p => p.Id)));

        }

        /// <summary>
        /// Supplies "EntityProfile" as the profile name for the parameterless constructor.
        /// </summary>
        private static string GetProfileName()
        {
            return typeof(EntityProfile).Name;
        }
    }
}
