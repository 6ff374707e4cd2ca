/*
 * Tracks stock figures for one shop product, which is required through the non-nullable
 * ShopProductId, and the warehouse inventories that belong to it. It has no logic beyond creating
 * that collection.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class Inventory : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public System.Guid ShopProductId { get; set; }
        /// <summary>
        /// All three quantities are nullable ints, so an unset figure is null rather than zero, and
        /// code comparing them must handle null.
        /// </summary>
        public int? EconomicQuantity { get; set; }
        public int? MinimumQuantity { get; set; }
        public int? Quantity { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }

        public virtual ShopProduct ShopProduct { get; set; }
        public virtual ICollection<WarehouseInventory> WarehouseInventories { get; set; }

        public Inventory()
        {
            this.WarehouseInventories = new HashSet<WarehouseInventory>();
        }
    }
}
