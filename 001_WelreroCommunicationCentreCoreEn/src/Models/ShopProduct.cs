using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// ShopProduct is a subclass of Product within Classification with specific characteristics what is or can be offered through the internet using a Webshop.
    /// </summary>
    public class ShopProduct : Product
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this shop product
        /// </summary>
        /// <returns>this.Name or base.ToString()</returns>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }

            return base.ToString();
        }

        public ShopProduct()
        {
            ShopOrderDetails = new HashSet<ShopOrderDetail>();
            Inventories = new HashSet<Inventory>();
        }

        /// <summary>
        /// Describes the command, which the customer supervisor may offer for the Product.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Indicates the date on which the customer wants to act on Product.
        /// </summary>
        public DateTime? ActionDate { get; set; }

        /// <summary>
        /// Applies only to Product type 'Code' (Goods.SubType): Note the author of the book.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Contact person of Supplier who makes supplier known with the Product.
        /// </summary>
        public Guid? ContactPersonId { get; set; }

        /// <summary>
        /// Describes the duration period of Shop product.
        /// </summary>
        public decimal? DeliveryPeriod { get; set; }

        /// <summary>
        /// Describes the cost for the development of Product.
        /// </summary>
        public decimal? DevelopmentCosts { get; set; }

        /// <summary>
        /// Describes how often delivery of Products is.
        /// </summary>
        public string DeliveryFrequency { get; set; }

        /// <summary>
        /// An image to be used for the Product. Can be attached through Webshop for example
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Applies only to Product type 'Code' (GoodsSubType): When Product.Code value is equal to 'Book', 'BookBundle', 'Courses', 'ElectronicGoodsBulk', 'Electronic', 'MagazineAnnual', 'Maps', 'NewspaperAnnual' or 'SheetMusic'. Note the ISBN number of the product.
        /// </summary>
        public decimal? ISBN { get; set; }

        /// <summary>
        /// Applies only to Product type 'Code' (GoodsSubType): When Product.Code value is equal to 'MagazineAnnual' or 'NewspaperAnnual'. Note the ISSN number of the product.
        /// </summary>
        public decimal? ISSN { get; set; }

        /// <summary>
        /// The package of goods or services
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// Applies only to Product type 'Code' (GoodsSubType): When Product.Code value is equal either to 'Book', 'BookBundle' or 'Courses'. Note the book's language code.
        /// </summary>
        public Guid? LanguageId { get; set; }

        /// <summary>
        /// Contains the person or department within the organization that will be responsible for coordinating the development of the service and facilitating it once the order is placed.
        /// </summary>
        public Guid? ManagerId { get; set; }

        /// <summary>
        /// Minimum length of validity of the Product. Expressed in months.
        /// </summary>
        public int? MinimalMonths { get; set; }

        public int ShopProductNumber { get; set; }

        /// <summary>
        /// Describes type of Shop Product.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Describes purchase costs of Product. Refers to the original invoice issued by the supplier of the product, of course possible discounts.
        /// </summary>
        public decimal? PurchaseCosts { get; set; }

        /// <summary>
        /// Supplier of the Product
        /// </summary>
        public Guid? SupplierId { get; set; }

        /// <summary>
        /// Related tariff group.
        /// </summary>
        public Guid? TariffGroupId { get; set; }

        /// <summary>
        /// Applies ONLY to the Product Type 'Service.' The number of months before the expiration date should you be notified.
        /// </summary>
        public int? TermOfNotice { get; set; }

        /// <summary>
        /// Applies ONLY to the Product Type 'Service'. There must be an agreement with the supplier to notify the customer at the end of each year
        /// </summary>
        public bool? TermOfNoticeEndOfYear { get; set; }

        /// <summary>
        /// Applies ONLY to the Product Type 'Service'. The inventory of the Product is known. Is in service of automatic notification about the need for the products.
        /// </summary>
        public bool? UsesInventory { get; set; }

        /// <summary>
        /// Application is ONLY to the Product Type 'Code' (GoodsSubType): When code value is equal either to 'Book', 'BookBundle' or 'Service'. Note the book's article code.
        /// </summary>
        public string ArticleCode { get; set; }

        /// <summary>
        /// Contains the general description of the product.
        /// </summary>
        public string Intro { get; set; }

        /// <summary>
        /// The employer of the ContactPerson
        /// </summary>
        public virtual Organization Supplier { get; set; }

        /// <summary>
        /// To which the employee is the principal contact in the relation to the Product 
        /// </summary>
        public virtual Employee ContactPerson { get; set; }

        /// <summary>
        /// The manager, subject to whom Product registered
        /// </summary>
        public virtual Employee Manager { get; set; }

        public virtual ICollection<ShopOrderDetail> ShopOrderDetails { get; set; }

        public virtual ICollection<Inventory> Inventories { get; set; }

        /// <summary>
        /// The default set for the Product if this object has no tariff set.
        /// </summary>
        public virtual TariffGroup TariffGroup { get; set; }
    }
}
