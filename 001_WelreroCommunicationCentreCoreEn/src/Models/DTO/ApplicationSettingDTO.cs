/*
 * Holds one named setting with its stored Value, a DefaultValue and a Type name, all as strings,
 * plus a sort order, display texts and optional links to a settings group and an administration.
 * The inherited ToString finds Name by reflection and returns it.
 */
using System;
using System.Data.Entity;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class ApplicationSettingDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        public string Name { get; set; }

        public string DefaultValue { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Both foreign keys are nullable, and nothing in this class keeps them in step with the
        /// navigation properties below.
        /// </summary>
        public Guid? GroupId { get; set; }

        public Guid? AdministrationId { get; set; }

        public int Order { get; set; }

        public bool? UsedInIntelliSense { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public AdministrationDTO Administration { get; set; }

        public ApplicationSettingGroupDTO ApplicationSettingGroup { get; set; }

    }
}
