/*
 * Two membership shapes. The first ties a party to a group under a role by id, with the member as
 * a lightweight party. The second is a list row that carries member, role and organization objects
 * without any ids.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class GroupMembershipDTO : PartyDTO
    {
        public Guid PartyId { get; set; }
        public Guid GroupId { get; set; }
        public Guid RoleId { get; set; }

        public virtual PartyLiteDTO Employee { get; set; }
        public virtual RoleDTO Role { get; set; }
    }

    [IgnoreInCodeCoverage]
    public class GroupMembershipPagedDTO
    {
        public virtual PartyLiteDTO Member { get; set; }
        public virtual RoleDTO Role { get;set; }
        public virtual OrganizationDTO Organization { get;set; }
    }
}
