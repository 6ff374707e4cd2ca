/*
 * Extends a contract detail with a required membership type key, its navigation property and an
 * optional status key.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class MembershipDTO : ContractDetailDTO
    {
        public Guid MembershipTypeId { get; set; }

        public virtual MembershipTypeDTO MembershipType { get; set; }

        public Guid? StatusId { get; set; }
    }
}
