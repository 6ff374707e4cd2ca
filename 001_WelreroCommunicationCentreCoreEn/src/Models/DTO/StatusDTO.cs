/*
 * Describes a status definition with validity dates, name, type, description, invoice text, bill
 * kind, an optional administration and audit fields; AssignedStatusDTO nests it through its Status
 * property.
 */
using System;
using System.ComponentModel;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class StatusDTO : BusinessObjectDTO, ITransientBusinessObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// DisplayName replaces the property name with a display label wherever
        /// System.ComponentModel metadata is read.
        /// </summary>
        [DisplayName("Gemaakt door")]
        public string CreatedById { get; set; }

        [DisplayName("Gewijzigd door")]
        public string ModifiedById { get; set; }
        
        [DisplayName("Gemaakt op")]
        public DateTime CreatedOn { get; set; }

        [DisplayName("Gewijzigd op")]
        public DateTime LastModifiedOn { get; set; }

        public string InvoiceDescription { get; set; }

        public string Name { get; set; }

        public string StatusType { get; set; }

        public string Description { get; set; }
        public Guid? AdministrationId { get; set; }
        public string BillKind { get; set; }
    }
}
