/*
 * Describes a category that products reference through Product.ProductCategoryId. It holds a name,
 * description, targets, audit stamps, an owning administration and its contract types.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class ProductCategory : BaseEntity, IBusinessObject
    {
        public ProductCategory()
        {
            // ContractTypes starts empty, so a new category can be enumerated without a null
            // check.
            ContractTypes = new HashSet<ContractType>();
        }

        #region Properties
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Non-nullable, unlike AdministrationId on Product, Role and TariffGroup, so an unset
        /// category carries Guid.Empty rather than null.
        /// </summary>
        public Guid AdministrationId { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string Targets { get; set; }
        #endregion

        #region Navigation properties

        public virtual Administration Administration { get; set; }
        public virtual ICollection<ContractType> ContractTypes { get; set; }

        #endregion
    }

}
