/*
 * Describes an administration with an optional validity window and per-party-kind dossier
 * settings. Because it implements ITransientBusinessObject, the inherited IsCurrent compares the
 * reference day with StartDate and EndDate by date only. A null bound is treated as open. The
 * inherited ToString returns Name.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class AdministrationDTO : BusinessObjectDTO, ITransientBusinessObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string DefaultRelationDossierWebUrl { get; set; }
        public string DefaultSubjectDossierWebUrl { get; set; }

        public string ExternalId { get; set; }
        public bool IsDefault { get; set; }
        public string Name { get; set; }
        public string Currency { get; set; }
        public string OrganizationDossierUse { get; set; }
        public string PersonDossierUse { get; set; }
        public string EmployeeDossierUse { get; set; }
        public string GroupDossierUse { get; set; }
    }
}
