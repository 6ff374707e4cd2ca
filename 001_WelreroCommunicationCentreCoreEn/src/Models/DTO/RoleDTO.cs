/*
 * Holds a role's name, validity dates and descriptive text, optional links to a tariff group and
 * administration, and the administration object itself.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using System;

    public class RoleDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        public string Name { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset date holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public string SortName { get; set; }
        public string Targets { get; set; }
        public Guid? TariffGroupId { get; set; }
        public Guid? AdministrationId { get; set; }

        // Child objects.
        public AdministrationDTO Administration { get; set; }
    }
}
