/*
 * Holds one tariff rule: amounts, a year, a class range and a discount, linked to the product,
 * characteristic, tariff group and table it applies to.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;


    [IgnoreInCodeCoverage]
    public class TariffRuleDTO : BusinessObjectDTO
    {
        public string Name { get; set; }
        /// <summary>
        /// Every numeric field is decimal, including Year and the class bounds, so values avoid
        /// binary floating-point rounding.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal BaseAmount { get; set; }
        public decimal Year { get; set; }
        public decimal ClassBegin { get; set; }
        public decimal ClassEnd { get; set; }
        public decimal DiscountPercentage { get; set; }
        public bool IsRetailPrice { get; set; }

        // Child objects.
        public ProductDTO Product { get; set; }
        public CharacteristicDefinitionDTO Characteristic { get; set; }
        public TariffGroupDTO TariffGroup { get; set; }
        public TariffTableDTO TariffTable { get; set; }
    }
}
