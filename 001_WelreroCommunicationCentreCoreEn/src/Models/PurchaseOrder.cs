/*
 * Records a stock order for a warehouse inventory, with an optional supplier and contact person.
 * It also holds ordered, delivered and current quantities, a validity period and audit stamps.
 * Organization.PurchaseOrders lists orders of this type.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class PurchaseOrder : BaseEntity, ITransientBusinessObject, IBusinessObject
    {
        public Guid Id { get; set; }

        /// <summary>
        /// A required Guid, while the supplier and contact ids are nullable. An order therefore
        /// always has an inventory id value, which is Guid.Empty if never set.
        /// </summary>
        public Guid WarehouseInventoryId { get; set; }

        public Guid? SupplierId { get; set; }

        public Guid? ContactPersonId { get; set; }

        /// <summary>
        /// The three quantities are independent nullable values, and no member here derives one
        /// from another.
        /// </summary>
        public int? DeliveredQuantity { get; set; }

        public int? CurrentInventoryQuantity { get; set; }

        public int? Quantity { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string Description { get; set; }

        public virtual Employee Employee { get; set; }

        public virtual Organization Organization { get; set; }

        public virtual WarehouseInventory WarehouseInventory { get; set; }
    }
}
