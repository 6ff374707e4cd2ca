/*
 * A shop order line: a contract detail with an optional product, quantities, duration and status.
 * IsReference lets repeated references to it be serialized once.
 */
using System;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [JsonObject(IsReference = true)]
    public class ShopOrderDetailDTO : ContractDetailDTO
    {
        public Guid? ShopProductId { get; set; }

        public int? DeliveredQuantity { get; set; }

        public string Duration { get; set; }

        public int? Quantity { get; set; }

        public string Status { get; set; }

        public virtual ShopProduct ShopProduct { get; set; }
    }
}
