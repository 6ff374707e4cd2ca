/*
 * Models an organization as a Party subtype with legal and registration fields such as chamber of
 * commerce and VAT numbers. It also holds the employees, products, supplier shop products,
 * purchase orders, departments and located meetings tied to it. Meeting.LocationParty and
 * ShopProduct.Supplier are typed as this class.
 */
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class Organization : Party
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this organization
        /// </summary>
        /// <returns>this.Name or base.ToString()</returns>
        public override string ToString()
        {

            // Only Name is consulted, so an organization that has only a FormalName or SortName1
            // still shows the inherited text.
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }

            return base.ToString();

        }

        /// <summary>
        /// The base Party constructor runs first, so a new Organization starts with its own six
        /// empty collections as well as all of Party's.
        /// </summary>
        public Organization()
        {
            Employees = new HashSet<Employee>();
            Products = new HashSet<Product>();
            SupplierShopProducts = new HashSet<ShopProduct>();
            LocationPartyMeetings = new HashSet<Meeting>();
            PurchaseOrders = new HashSet<PurchaseOrder>();
            Departments = new HashSet<Department>();
        }
        public string Name { get; set; }

        public string FormalName { get; set; }

        public string FinancialStatus { get; set; }

        public string ChamberOfCommerceNumber { get; set; }

        public string VatNumber { get; set; }

        public string Keywords { get; set; }

        public string EstablishmentChamberOfCommerceNumber { get; set; }

        public string SortName1 { get; set; }

        public virtual ICollection<Employee> Employees { get; set; }

        public virtual ICollection<Product> Products { get; set; }

        public virtual ICollection<ShopProduct> SupplierShopProducts { get; set; }

        public virtual ICollection<Meeting> LocationPartyMeetings { get; set; }

        public virtual ICollection<PurchaseOrder> PurchaseOrders { get; set; }

        public virtual ICollection<Department> Departments { get; set; }
    }
}
