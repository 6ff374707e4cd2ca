/*
 * Tariff table entity, optionally owned by an Administration, that groups TariffGroups and
 * TariffRules and is referenced by Products. ToString gives its Name when set.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public partial class TariffTable : BaseEntity, IBusinessObject, IAdministrationHolder
    {
        public override string ToString()
        {
            return !string.IsNullOrEmpty(Name) ? Name : base.ToString();
        }

        /// <summary>
        /// All three collections start as empty HashSets, so a new table can receive products,
        /// groups and rules before it is saved.
        /// </summary>
        public TariffTable()
        {
            this.Products = new HashSet<Product>();
            this.TariffGroups = new HashSet<TariffGroup>();
            this.TariffRules = new HashSet<TariffRule>();
        }
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string BillingMethod { get; set; }
        public Nullable<System.Guid> AdministrationId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable Guid with no navigation property declared for it here.
        /// </summary>
        public Nullable<System.Guid> BaseTypeId { get; set; }
        /// <summary>
        /// IsFinal and Target are stored as given; nothing in this class enforces them.
        /// </summary>
        public bool IsFinal { get; set; }
        public string Target { get; set; }
        public virtual Administration Administration { get; set; }
        public virtual ICollection<Product> Products { get; set; }
        public virtual ICollection<TariffGroup> TariffGroups { get; set; }
        public virtual ICollection<TariffRule> TariffRules { get; set; }
    }
}
