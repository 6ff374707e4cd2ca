/*
 * Models a named group as a Party subtype, adding team settings, a notification flag and a set of
 * meetings. Meeting carries a GroupId and a Group navigation of this type.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class Group : Party
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this Group
        /// </summary>
        /// <returns>this.Name or base.ToString()</returns>
        public override string ToString()
        {

            // Null and empty names both fall back to the inherited text, so a group whose Name is
            // "" never displays as a blank string.
            if (string.IsNullOrEmpty(this.Name))
            {
                return base.ToString();
            }

            return this.Name;
        }


        public Group()
        {
            // Meetings starts as an empty set, so callers can enumerate or add to it on a new
            // group without checking for null.
            Meetings = new HashSet<Meeting>();
        }

        public string Name { get; set; }

        public string Targets { get; set; }

        public bool? NotifyMembers { get; set; }

        public bool TeamEnabled { get; set; }

        public String TeamId { get; set; }

        public String TeamLink { get; set; }

        public String TeamName { get; set; }

        public virtual ICollection<Meeting> Meetings { get; set; }
    }
}
