/*
 * Carries one employment link between a person and an organization, optionally with a role. It
 * holds both the bare ids and the nested person, organization and role objects, plus flat name
 * copies for display. The DataAnnotations attributes supply labels and validation during model
 * binding and in forms.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class EmployeeDTO : PartyDTO
    {
        [DisplayName(@"Unieke identificatie van de rol")]
        public Guid? RoleId { get; set; }

        [DisplayName(@"Unieke identificatie van de persoon")]
        [Required]
        public Guid PersonId { get; set; }

        [DisplayName(@"Unieke identificatie van de organisatie")]
        [Required]
        public Guid OrganizationId { get; set; }

        /// <summary>
        /// With ConvertEmptyStringToNull false, MVC binding keeps an emptied field as "" instead of
        /// turning it into null, so a cleared function differs from one never sent.
        /// </summary>
        [DisplayName(@"Functie (vrij tekstveld)"),
        DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Function { get; set; }

        [DisplayName(@"Standaardfunctie")]
        public bool IsDefault { get; set; }

        [DisplayName(@"Intern adres (afdeling)")]
        public string InternalAddress { get; set; }

        [DisplayName(@"Naam van de organisatie")]
        public string OrganizationName { get; set; }

        [DisplayName(@"Naam van de persoon")]
        public string PersonName { get; set; }

        [DisplayName(@"Naam van de afdeling")]
        public string DepartmentName { get; set; }

        [DisplayName(@"Verwijzing naar de persoon")]
        public PersonDTO Person { get; set; }

        [DisplayName(@"Verwijzing naar de organisatie")]
        public OrganizationDTO Organization { get; set; }

        [DisplayName(@"Verwijzing naar de rol")]
        public RoleDTO Role { get; set; }
    }
}
