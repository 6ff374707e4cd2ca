using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// The participant for a meeting.
    /// </summary>
    [IgnoreInCodeCoverage]
    public class Participant : Party
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this participant
        /// </summary>
        /// <returns>The related party's ToString or "-"</returns>
        public override string ToString()
        {
            return RelatedParty != null ? RelatedParty.ToString() : "-";
        }

        /// <summary>
        /// Identifier of substituted participant.
        /// </summary>
        public Guid? SubstituteId { get; set; }
	    /// <summary>
        /// Identifier of party.
        /// </summary>
        public Guid? PartyId { get; set; }
	    /// <summary>
        /// Is introducee?
        /// </summary>
        public bool IsIntroducee { get; set; }
	    /// <summary>
        /// Is substitute participant?
        /// </summary>
        public bool IsSubstitute { get; set; }
	    /// <summary>
        /// Identifier of role.
        /// </summary>
        public Guid? RoleId { get; set; }
	    /// <summary>
        /// Identifier of meeting.
        /// </summary>
        public Guid? MeetingId { get; set; }
        /// <summary>
        /// Email address for communication purposes.
        /// </summary>
        public string CommunicationEmailAddress { get; set; }


        /// <summary>
        /// The related meeting.
        /// </summary>
        public virtual Meeting Meeting { get; set; }
	    /// <summary>
        /// The party related to this participant.
        /// </summary>
        public virtual Party RelatedParty { get; set; }
	    /// <summary>
        /// The role related to this participant.
        /// </summary>
        public virtual Role Role { get; set; }
    }
}
