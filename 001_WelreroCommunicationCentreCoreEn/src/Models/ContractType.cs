/*
 * Holds a contract type with its name, administration and advance billing settings, and lists the
 * contracts, products and product categories of that type, all of which start empty. Unlike the
 * entity classes around it, it has no base class, no interfaces and no ToString override.
 * Contract.ToString uses its Name as the contract's display text.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a ContractType
    /// </summary>
    public class ContractType
    {
        public ContractType() {
            Contracts = new HashSet<Contract>();
            Products = new HashSet<Product>();
            ProductCategories = new HashSet<ProductCategory>();
        }
    
        public System.Guid Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public System.Guid AdministrationId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string ExternalId { get; set; }
        public bool AdvanceBilling { get; set; }
        public Nullable<decimal> AdvancePercentage { get; set; }
        public bool ShowBase { get; set; }
    
        public virtual Administration Administration { get; set; }
        public virtual ICollection<Contract> Contracts { get; set; }
        public virtual ICollection<Product> Products { get; set; }
        public virtual ICollection<ProductCategory> ProductCategories { get; set; }
    }
}
