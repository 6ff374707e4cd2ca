/*
 * List row for groups that repeats GroupDTO's fields flat, with its own Id and an optional Number,
 * and does not inherit from PartyDTO.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class GroupPagedDTO : IAlphanumericIdentifiers
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ExternalId { get; set; }

        public string Targets { get; set; }

        public string Description { get; set; }

        public bool? NotifyMembers { get; set; }

        public object Profile { get; set; }

        public int? Number { get; set; }
    }
}
