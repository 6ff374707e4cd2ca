using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// Product is an Entity and a subject of trade. Product may be a (not taxable) contribution (such as Membership in an organisation, magazine subscription), goods (such as a textbook), purchased service (such as attending a course/evening course) and others.
    /// </summary>
    public class Product : BaseEntity, ITransientBusinessObject, IBusinessObject, IAlphanumericIdentifiers, IAdministrationHolder, IMainObject
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this Product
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

        public Product()
        {
            TariffRules = new HashSet<TariffRule>();
            BusinessObjectClassification = new HashSet<BusinessObjectClassification>();
            Documents = new HashSet<Document>();
            MemberBenefitActions = new HashSet<MemberBenefitAction>();
        }

        /// <summary>
        /// Unique identifier (Primary key)
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Product name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Foreign key 'Product group' or subclass 'Product kind'
        /// </summary>
        public Guid? ProductCategoryId { get; set; }

        /// <summary>
        /// Dynamic properties (this is not mapped in Entity framework)
        /// </summary>
        public string FlexElements { get; set; }

        /// <summary>
        /// Used for import to another system. Indications which represent a Product may vary from external system to this system.
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Foreign key Administration (used in DbContext)
        /// </summary>
        public Guid? AdministrationId { get; set; }

        /// <summary>
        /// Description 
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Start date
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Product can be discontinued.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// (for audit trail)
        /// </summary>
        public string CreatedById { get; set; }

        /// <summary>
        /// (for audit trail)
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// (for audit trail)
        /// </summary>
        public string ModifiedById { get; set; }

        /// <summary>
        /// (for audit trail).
        /// </summary>
        public DateTime LastModifiedOn { get; set; }

        /// <summary>
        /// Text which must be mentioned on the Invoice at the billing of the Product
        /// </summary>
        public string InvoiceDescription { get; set; }      //InvoiceDescription	

        /// <summary>
        /// To distinguish the use of the designated percentage for sales and purchases.
        /// </summary>
        public Guid? LedgerAccountId { get; set; }

        /// <summary>
        /// Part of Business rules (Recognise Profit object): Used in formation concerning profit or loss related to the Product.
        /// </summary>
        public Guid? CostCenterId { get; set; }                     //has no FK

        /// <summary>
        /// Billers for which Products and / or Services are designated.
        /// </summary>
        public Guid? CostCarrierId { get; set; }                    //has no FK

        /// <summary>
        /// VatCodeId when Product is Bookable
        /// </summary>
        public Guid? VatCodeId { get; set; }             

        /// <summary>
        /// Can be changed once and only before any actual Product.Price is used
        /// </summary>
        public Guid? TariffTableId { get; set; }

        /// <summary>
        /// Part of Business rules (Create InvoiceLine): To link annual sales. Some products with different codes connect to an annual range, i.e. Membership types and their respective entrance fees and Website for news and for vacancies.
        /// </summary>
        public Guid? ProjectCodeId { get; set; }

        /// <summary>
        /// Contract type part of business rule.
        /// </summary>
        public Guid? DefaultContractTypeId { get; set; }

        /// <summary>
        /// This Role is set to the contract detail when Set is contructed
        /// </summary>
        public Guid? DefaultRoleId { get; set; }

        /// <summary>
        /// Product attachment is allowed
        /// </summary>
        public bool AllowAttachments { get; set; }

        /// <summary>
        /// Product attachment use
        /// </summary>
        public string AttachmentUse { get; set; }

        /// <summary>
        /// Short name for csv import and export
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Organization allocation (min.1)
        /// </summary>
        public Guid? OrganizationId { get; set; }                //has no FK

        /// <summary>
        /// Flexible contract detail refering to this product
        /// </summary>
        public bool MultiProduct { get; set; }

        /// <summary>
        /// Motivation for adding a FlexElement
        /// </summary>
        public string RelationType { get; set; }

        /// <summary>
        /// Attribute for adding a FlexElement
        /// </summary>
        public string NumberAssignment { get; set; }

        /// <summary>
        /// For addition of a FlexElement
        /// </summary>
        public string Availability { get; set; }

        public string OrganizationAllocation { get; set; }      //OrganizationAllocation

        /// <summary>
        /// This mode allows to control creation of the flexible contract details. Parent membership type is modified automatically if parent product type has this value assigned.
        /// </summary>
        public string DependantProductType { get; set; }

        /// <summary>
        /// Description in the invoice after First choice
        /// </summary>
        public string InvoiceDescriptionEntrance { get; set; }              //InvoiceDescriptionEntrance		

        /// <summary>
        /// Explanation of the invoice after First choice
        /// </summary>
        public string InvoiceExplanation { get; set; }

        /// <summary>
        /// Normally contract takes the year
        /// </summary>
        public string TimeProportion { get; set; }

        /// <summary>
        /// Product numbering
        /// </summary>
        public int? Number { get; set; }

        public int? NextContractDetailNumber { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public string UpdatedById { get; set; }

        /// <summary>
        /// The administration to which this object belongs.
        /// </summary>
        public virtual Administration Administration { get; set; } //(Administration) Ticket belongs to Administration.

        public virtual Organization Organization { get; set; } // (Organization)   

        public virtual Role DefaultRole { get; set; } // (Role)

        /// <summary>
        /// Rule which belongs to a certain TariffTable. Rule records TariffRan values that belonging TariffConditions must belong. If rule is true, the TariffAmounts belonging to this rule are able to affect the rating of the tariffable object.
        /// Business rule: To facilitate the rating of a tariffable object a rule and all its conditions must be satisfied.
        /// </summary>
        public virtual ICollection<TariffRule> TariffRules { get; set; } // (TariffRule)

        public virtual TariffTable TariffTable { get; set; } // (TariffTable)

        public virtual ContractType ContractType { get; set; }

        public virtual ICollection<BusinessObjectClassification> BusinessObjectClassification { get; set; }

        public virtual MembershipType MembershipType { get; set; }

        public virtual ProductCategory ProductCategory { get; set; }

        public virtual ICollection<Document> Documents { get; set; }

        public virtual Register Register { get; set; }
        public virtual ICollection<MemberBenefitAction> MemberBenefitActions { get; set; }
    }
}
