/*
 * Entity placing an Inventory item at a warehouse location with an optional Quantity, and
 * collecting the PurchaseOrders tied to that placement.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public partial class WarehouseInventory : BaseEntity, IBusinessObject
    {
        public WarehouseInventory()
        {
            // Empty set so PurchaseOrders is never null on a new instance.
            this.PurchaseOrders = new HashSet<PurchaseOrder>();
        }
        public System.Guid Id { get; set; }
        public System.Guid InventoryId { get; set; }
        /// <summary>
        /// WarehouseId has no navigation property in this class.
        /// </summary>
        public System.Guid WarehouseId { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Nullable, where null means no quantity was recorded, which is distinct from zero.
        /// </summary>
        public Nullable<int> Quantity { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public virtual Inventory Inventory { get; set; }
        public virtual ICollection<PurchaseOrder> PurchaseOrders { get; set; }
    }
}
