/*
 * Same added members as MembershipDTO, on top of the contract detail fields.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class MembershipPagedDTO : ContractDetailDTO
    {
        public Guid MembershipTypeId { get; set; }

        public virtual MembershipTypeDTO MembershipType { get; set; }

        public Guid? StatusId { get; set; }
    }
}
