/*
 * A party's place in a meeting, with a role and an optional substitute. The meeting and party
 * objects are JsonIgnored, so JSON carries only their ids, while the role object is still written
 * out.
 */
using System;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class ParticipantDTO : PartyDTO
    {
        public Guid? SubstituteId { get; set; }

        public Guid? PartyId { get; set; }

        public bool IsIntroducee { get; set; }

        public bool IsSubstitute { get; set; }

        public Guid? RoleId { get; set; }

        public Guid? MeetingId { get; set; }

        [JsonIgnore]
        public virtual MeetingDTO Meeting { get; set; }

        [JsonIgnore]
        public virtual PartyDTO Party { get; set; }

        public virtual RoleDTO Role { get; set; }
    }
}
