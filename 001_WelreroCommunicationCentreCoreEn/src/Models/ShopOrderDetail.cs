/*
 * A contract detail for a shop product order, with quantities, duration and status.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class ShopOrderDetail : ContractDetail
    {
        public int? DeliveredQuantity { get; set; }
        public string Duration { get; set; }
        public int? Quantity { get; set; }
        public string Status { get; set; }
        public System.Guid? ShopProductId { get; set; }

        public virtual ShopProduct ShopProduct { get; set; }

        /// <summary>
        /// Defers to ContractDetail's ToString when ObjectName has text. Otherwise it uses the
        /// loaded ShopProduct's Name, and without a product it falls back to the inherited Id as
        /// text rather than an empty string.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.ObjectName))
            {
                result = base.ToString();
            }
            else if (this.ShopProduct != null)
            {
                result = this.ShopProduct.Name;
            }
            else
            {
                result = this.Id.ToString();
            }

            return result;
        }
    }
}
