/*
 * A node in a classification tree, optionally tied to an administration. IsReference makes
 * Json.NET write $id/$ref markers, so a parent that is reached more than once is written only
 * once. Children is excluded from JSON, so serialization follows the Parent chain upward only. The
 * inherited ToString returns Name.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]
    public class ClassificationDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        /// <summary>
        /// Children starts as an empty list, so adding child nodes needs no null check.
        /// </summary>
        public ClassificationDTO()
        {
            Children = new List<ClassificationDTO>();
        }

        public override Guid Id { get; set; }

        public string Abbreviation { get; set; }

        public string ExternalId { get; set; }

        public string IsAssignable { get; set; }

        /// <summary>
        /// Selection state for the UI, never serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected { get; set; }

        public string Name { get; set; }

        public bool? SelfService { get; set; }

        /// <summary>
        /// For a new instance, Targets is null rather than None; the attribute only guides
        /// serializer default handling.
        /// </summary>
        [DefaultValue(ClassificationTargets.None)]
        public ClassificationTargets? Targets { get; set; }

        [JsonIgnore]
        public virtual ICollection<ClassificationDTO> Children { get; set; }

        public ClassificationDTO Parent { get; set; }
        public AdministrationDTO Administration { get; set; }
    }
}
