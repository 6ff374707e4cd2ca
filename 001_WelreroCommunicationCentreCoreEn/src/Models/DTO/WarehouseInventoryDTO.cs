/*
 * Quantity of one inventory item held at a named location, pointing to the InventoryDTO it belongs
 * to.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class WarehouseInventoryDTO : BusinessObjectDTO
    {
        public string Location { get; set; }
        public int Quantity { get; set; }
        public InventoryDTO Inventory { get; set; }
    }
}
