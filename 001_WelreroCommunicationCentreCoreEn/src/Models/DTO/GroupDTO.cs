/*
 * Group party with name, description, targets and an untyped profile.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class GroupDTO : PartyDTO
    {
        /// <summary>
        /// GroupId has no storage of its own, so setting either GroupId or the inherited Id changes
        /// both.
        /// </summary>
        public Guid GroupId 
        { 
          get => Id;
          set => Id = value;
        }

        public string Name { get; set; }

        public string ExternalId { get; set; }

        public string Targets { get; set; }

        public string Description { get; set; }

        public bool? NotifyMembers { get; set; }

        public object Profile { get; set; }
    }
}
