/*
 * Supplies the member options that EntityProfile's maps use to fill single destination members,
 * each through one MapFrom expression. Most pick, from a source's Addresses, the first address
 * whose AddressType.Name equals a fixed type name ("Postadres", "Factuuradres", "Telefoon",
 * "Mobiel", "Fax", "E-mail", "Facebook", "Instagram", "LinkedIn", "Twitter", "Website"), and give
 * null when none matches. The others sort characteristic values, flatten classification links to
 * their classifications, list choice values, and choose the assessment period or status in force
 * today.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using System.Linq;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Newtonsoft.Json.Converters;
using System.Data;
using System.Web.Configuration;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
    public partial class EntityProfile : Profile
    {

        #region Member mappings

        /// <summary>
        /// Maps from DTO to entity. Values are ordered by their characteristic group's Order, then
        /// by the definition's own Order, so every value needs a Definition with a
        /// CharacteristicGroup. Example: A (group 2, definition 1), B (group 1, definition 3) and C
        /// (group 1, definition 2) come out as C, B, A.
        /// </summary>
        private static void MapPartyCharacteristicValues(IMemberConfigurationExpression<PartyDTO, Party, ICollection<CharacteristicValue>> opt)
        {
            opt.MapFrom(src => src.CharacteristicValues.OrderBy(cv => cv.Definition.CharacteristicGroup.Order).ThenBy(cv => cv.Definition.Order));
        }

        /// <summary>
        /// Each link in Classifications is replaced by the classification it points to, keeping the
        /// collection order.
        /// </summary>
        private static void MapPartyClassifications(IMemberConfigurationExpression<Party, PartyDTO, ICollection<ClassificationDTO>> opt)
        {
            opt.MapFrom(src => src.Classifications.Select(clas => clas.Classification));
        }

        /// <summary>
        /// The name test is an exact, case-sensitive comparison. When a party has several postal
        /// addresses, the first in collection order wins.
        /// </summary>
        private static void MapPartyLitePostalAddress(IMemberConfigurationExpression<Party, PartyLiteDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Postadres").FirstOrDefault());
        }

        private static void MapPartyLiteInvoiceAddress(IMemberConfigurationExpression<Party, PartyLiteDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Factuuradres").FirstOrDefault());
        }

        /// <summary>
        /// Telefoon, Mobiel and Fax each fill their own phone member. Only the exact type name is
        /// taken, so a Mobiel address is never used here.
        /// </summary>
        private static void MapPartyLitePhone(IMemberConfigurationExpression<Party, PartyLiteDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Telefoon").FirstOrDefault());
        }

        private static void MapPartyLiteMobile(IMemberConfigurationExpression<Party, PartyLiteDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Mobiel").FirstOrDefault());
        }

        /// <summary>
        /// Fax matches only addresses typed "Fax". Such an address is the one
        /// SetPhoneAddressElements writes with a Netnummer.
        /// </summary>
        private static void MapPartyLiteFax(IMemberConfigurationExpression<Party, PartyLiteDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Fax").FirstOrDefault());
        }

        /// <summary>
        /// The type name includes the hyphen, so an address typed "Email" would not match and the
        /// member gets null.
        /// </summary>
        private static void MapPartyLiteEmail(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "E-mail").FirstOrDefault());
        }

        private static void MapPartyLiteFacebook(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Facebook").FirstOrDefault());
        }

        private static void MapPartyLiteInstagram(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Instagram").FirstOrDefault());
        }

        private static void MapPartyLiteLinkedIn(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "LinkedIn").FirstOrDefault());
        }

        private static void MapPartyLiteTwitter(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Twitter").FirstOrDefault());
        }

        private static void MapPartyLiteWebsite(IMemberConfigurationExpression<Party, PartyLiteDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Website").FirstOrDefault());
        }

        private static void MapCharacteristicChoices(IMemberConfigurationExpression<CharacteristicDefinition, CharacteristicDefinitionDTO, IEnumerable<string>> opt)
        {
            // Only the Value text of each choice definition is kept, in collection order.
            opt.MapFrom(src => src.CharacteristicChoiceDefinitions.Select(ccd => ccd.Value));
        }

        private static void MapCurrentAssessmentPeriod(IMemberConfigurationExpression<RegisterSubscription, RegisterSubscriptionDTO, AssessmentPeriodDTO> opt)
        {
            // A period is current when it has started by today (or has no start) and has not ended
            // before today (or has no end); both ends are inclusive. DateTime.Today is read each
            // time a mapping runs. Example: a period that began yesterday with no end matches, and
            // one that ended yesterday does not. With overlapping periods, the first in collection
            // order wins.
            opt.MapFrom(src => src.AssessmentPeriods.FirstOrDefault(period => (period.StartDate == null || period.StartDate <= DateTime.Today) && (period.EndDate == null || period.EndDate >= DateTime.Today)));
        }

        private static void MapCurrentAssignedStatus(IMemberConfigurationExpression<RegisterSubscription, RegisterSubscriptionDTO, AssignedStatusDTO> opt)
        {
            // Uses the same inclusive today test as the assessment period, over the AssignedStatus
            // collection, and gives null when no status is in force.
            opt.MapFrom(src => src.AssignedStatus.FirstOrDefault(status => (status.StartDate == null || status.StartDate <= DateTime.Today) && (status.EndDate == null || status.EndDate >= DateTime.Today)));
        }

        private static void MapFlexObjectClassifications(IMemberConfigurationExpression<FlexObject, FlexObjectDTO, ICollection<ClassificationDTO>> opt)
        {
            // Flattens flex object classifications the same way as party classifications.
            opt.MapFrom(src => src.Classifications.Select(clas => clas.Classification));
        }

        /// <summary>
        /// The employee options repeat the party ones for EmployeeDTO, with the same type names and
        /// the same first-match rule.
        /// </summary>
        private static void MapEmployeePostalAddress(IMemberConfigurationExpression<Employee, EmployeeDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Postadres").FirstOrDefault());
        }

        private static void MapEmployeeInvoiceAddress(IMemberConfigurationExpression<Employee, EmployeeDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Factuuradres").FirstOrDefault());
        }

        private static void MapEmployeePhone(IMemberConfigurationExpression<Employee, EmployeeDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Telefoon").FirstOrDefault());
        }

        private static void MapEmployeeMobile(IMemberConfigurationExpression<Employee, EmployeeDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Mobiel").FirstOrDefault());
        }

        private static void MapEmployeeFax(IMemberConfigurationExpression<Employee, EmployeeDTO, PhoneNumberDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Fax").FirstOrDefault());
        }

        private static void MapEmployeeEmail(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "E-mail").FirstOrDefault());
        }

        private static void MapEmployeeFacebook(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Facebook").FirstOrDefault());
        }

        private static void MapEmployeeInstagram(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Instagram").FirstOrDefault());
        }

        private static void MapEmployeeLinkedIn(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "LinkedIn").FirstOrDefault());
        }

        private static void MapEmployeeTwitter(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Twitter").FirstOrDefault());
        }

        private static void MapEmployeeWebsite(IMemberConfigurationExpression<Employee, EmployeeDTO, DigitalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Website").FirstOrDefault());
        }

        /// <summary>
        /// For persons the same rule gives the postal address: the first "Postadres" in collection
        /// order, or null.
        /// </summary>
        private static void MapPersonPostalAddress(IMemberConfigurationExpression<Person, PersonDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Postadres").FirstOrDefault());
        }

        private static void MapPersonInvoiceAddress(IMemberConfigurationExpression<Person, PersonDTO, PhysicalAddressDTO> opt)
        {
            opt.MapFrom(src => src.Addresses.Where(a => a.AddressType.Name == "Factuuradres").FirstOrDefault());
        }

        #endregion Member mappings

    }



}
