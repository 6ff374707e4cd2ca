/*
 * Flat row shape for paged employee lists. Ids, names and audit stamps sit directly on the object
 * rather than in nested DTOs, so a page of rows can be filled and serialized without loading
 * person, organization or role objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class EmployeePagedDTO : IAlphanumericIdentifiers
    {
        public Guid Id { get; set; }
        public Guid RoleId { get; set; }
        public Guid PersonId { get; set; }
        public Guid OrganizationId { get; set; }
        public string DepartmentName { get; set; }
        public string Function { get; set; }
        public string Surname { get; set; }
        public string Role { get; set; }
        public string Organization { get; set; }
        public string ExternalId { get; set; }
        public int? Number { get; set; }
        /// <summary>
        /// Unlike the paged organization row, this has no JsonIgnore, so Newtonsoft writes the raw
        /// bytes as a base64 string in every row.
        /// </summary>
        public byte[] Image { get; set; }
        public string EmailAddress { get; set; }


        [DisplayName(@"Gemaakt door")]
        public string CreatedById { get; set; }

        [DisplayName(@"Gewijzigd door")]
        public string ModifiedById { get; set; }

        [DisplayName(@"Gemaakt op")]
        public DateTime CreatedOn { get; set; }

        [DisplayName(@"Laatst gewijzigd op")]
        public DateTime LastModifiedOn { get; set; }


        [DisplayName(@"Bijgewerkt op")]
        public DateTime? UpdatedOn { get; set; }

        [DisplayName(@"Bijgewerkt door")]
        public string UpdatedById { get; set; }
        
        public virtual ICollection<AdministrationDTO> Administrations { get; set; }
    }
}
