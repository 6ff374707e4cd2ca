/*
 * Links a party to a group under a role through three key ids with matching navigations, and is
 * itself a Party subtype.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class GroupMembership : Party
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this GroupMembership
        /// </summary>
        /// <returns>string.Format("{0} - {1}", this.Group.Name, this.Party.ToString())</returns>
        public override string ToString()
        {
            // Each missing navigation formats as empty text, so the separator always appears: with
            // Group null the result is " - " followed by the party's text, and with both null it
            // is just " - ".
            return string.Format("{0} - {1}", this.Group != null ? this.Group.Name : null, this.Party != null ? this.Party.ToString() : null);
        }

        public Guid PartyId { get; set; }
        public Guid GroupId { get; set; }
        public Guid RoleId { get; set; }

        public virtual Party Party { get; set; }
        public virtual Role Role { get; set; }
        public virtual Group Group { get; set; }
    }
}
