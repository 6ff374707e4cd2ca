/*
 * Stock levels for one shop product: current, economic and minimum quantities.
 * WarehouseInventoryDTO points here for amounts held at each location.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class InventoryDTO : BusinessObjectDTO
    {
        public int Quantity { get; set; }
        public int EconomicQuantity { get; set; }
        public int MinimumQuantity { get; set; }
        public ShopProduct ShopProduct { get; set; }
    }
}
