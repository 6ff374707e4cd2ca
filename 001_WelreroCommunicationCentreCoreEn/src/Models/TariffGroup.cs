/*
 * Names a tariff group that parties, roles and shop products reference through their
 * TariffGroupId. It can optionally be bound to a tariff table and an administration. It also holds
 * two separate contract-detail collections, calculated and manual, together with its own tariff
 * rules. ToString shows the name and otherwise falls back to the inherited text.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class TariffGroup : BaseEntity, IBusinessObject, IAdministrationHolder
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this tariff group
        /// </summary>
        /// <returns>this.Name or base.ToString()</returns>
        public override string ToString()
        {

            // Null and empty names are treated alike and both give the inherited text.
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }

            return base.ToString();
        }

        /// <summary>
        /// Every collection starts empty, so a fresh group can be enumerated or added to without
        /// null checks.
        /// </summary>
        public TariffGroup()
        {
            CalculatedContractDetails = new HashSet<ContractDetail>();
            ManualContractDetails = new HashSet<ContractDetail>();
            Parties = new HashSet<Party>();
            Roles = new HashSet<Role>();
            ShopProducts = new HashSet<ShopProduct>();
            TariffRules = new HashSet<TariffRule>();
        }
        #region Set

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string ExternalId { get; set; }

        /// <summary>
        /// Nullable, so a group can exist without a tariff table. Product carries its own separate
        /// TariffTableId.
        /// </summary>
        public Guid? TariffTableId { get; set; }

        /// <summary>
        /// Singular here, whereas Group, Role and ProductCategory use a property named Targets.
        /// </summary>
        public string Target { get; set; }

        public string Abbreviation { get; set; }

        /// <summary>
        /// Nullable, unlike ProductCategory.AdministrationId, so a group may belong to no
        /// administration.
        /// </summary>
        public Guid? AdministrationId { get; set; }

        #endregion
        #region Navigational Properties

        public virtual Administration Administration { get; set; }

        /// <summary>
        /// CalculatedContractDetails and ManualContractDetails hold the same element type but are
        /// separate collections.
        /// </summary>
        public virtual ICollection<ContractDetail> CalculatedContractDetails { get; set; }

        public virtual ICollection<ContractDetail> ManualContractDetails { get; set; }

        /// <summary>
        /// Each entry is a Party whose TariffGroupId refers to a group, and it may be any Party
        /// subtype.
        /// </summary>
        public virtual ICollection<Party> Parties { get; set; }

        public virtual ICollection<Role> Roles { get; set; }

        public virtual ICollection<ShopProduct> ShopProducts { get; set; }

        public virtual ICollection<TariffRule> TariffRules { get; set; }

        public virtual TariffTable TariffTable { get; set; }
        #endregion
    }
}
