/*
 * Tariff rule entity that optionally belongs to a TariffTable, a TariffGroup, a Product and a
 * CharacteristicDefinition. It holds a Year, a ClassBegin to ClassEnd range, amounts, a divider, a
 * discount percentage and a validity window, all nullable.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public partial class TariffRule : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// Shows Name when it has text; a null or empty Name falls back to the base implementation.
        /// </summary>
        public override string ToString()
        {
            return !string.IsNullOrEmpty(Name) ? Name : base.ToString();
        }
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public Nullable<System.Guid> TariffTableId { get; set; }
        public Nullable<System.Guid> TariffGroupId { get; set; }
        /// <summary>
        /// Year and the class bounds are nullable decimals where null means unset, so comparisons
        /// against them must handle null before using the values.
        /// </summary>
        public Nullable<decimal> Year { get; set; }
        public Nullable<decimal> ClassBegin { get; set; }
        public Nullable<decimal> ClassEnd { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public Nullable<System.Guid> ProductId { get; set; }
        public Nullable<System.Guid> CharacteristicDefinitionId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public Nullable<decimal> Divider { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public Nullable<decimal> DiscountPercentage { get; set; }
        public bool IsRetailPrice { get; set; }
        public Nullable<decimal> BaseAmount { get; set; }
        /// <summary>
        /// The navigation properties are virtual so EF proxies can load them lazily when lazy
        /// loading is enabled.
        /// </summary>
        public virtual CharacteristicDefinition CharacteristicDefinition { get; set; }
        public virtual Product Product { get; set; }
        public virtual TariffGroup TariffGroup { get; set; }
        public virtual TariffTable TariffTable { get; set; }
    }
}
