/*
 * Transfers a named, ordered group of application settings with audit fields, its settings
 * collection and an optional parent group of the same type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// IsReference makes Newtonsoft write $id and $ref markers, so an object met twice in the graph
    /// is written once and then referenced rather than repeated.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class ApplicationSettingGroupDTO : BusinessObjectDTO
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public string CreatedById { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public virtual ICollection<ApplicationSettingDTO> ApplicationSettings { get; set; }
        public ApplicationSettingGroupDTO Parent { get; set; }
    }
}
