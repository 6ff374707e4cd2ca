/*
 * Order for a quantity over a date range that tracks delivered and current inventory counts.
 * Supplier, warehouse inventory and contact person are JsonIgnored, so JSON carries only the dates
 * and counts beside what the base class adds.
 */
using System;
using Newtonsoft.Json;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class PurchaseOrderDTO : BusinessObjectDTO, ITransientBusinessObject, IBusinessObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public int Quantity { get; set; }

        public int DeliveredQuantity { get; set; }
        public int CurrentInventoryQuantity { get; set; }

        [JsonIgnore]
        public OrganizationDTO Supplier { get; set; }

        [JsonIgnore]
        public WarehouseInventoryDTO WarehouseInventory { get; set; }

        [JsonIgnore]
        public EmployeeDTO ContactPerson { get; set; }
    }
}
