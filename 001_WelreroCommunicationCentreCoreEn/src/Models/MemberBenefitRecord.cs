/*
 * One row of a member benefit action: an organisation's identity and address, chamber of commerce
 * numbers, contract and discount periods, realised discount and revenue, counts and flags. It is
 * tied to the action, party, contract and contract detail it relates to. It uses an int Id, and
 * like MemberBenefitAction it does not derive from BaseEntity.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;

    public partial class MemberBenefitRecord
    {
        public int Id { get; set; }
        public Nullable<int> PartyNumber { get; set; }
        public string OrganizationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string StreetAndNumber { get; set; }
        public string PostalCode { get; set; }
        public string Action { get; set; }
        public string Error { get; set; }
        public string CustomerNumber { get; set; }
        /// <summary>
        /// The bool flags here are nullable, so each has three states and null must be handled
        /// separately from false.
        /// </summary>
        public Nullable<bool> IsMember { get; set; }
        public string ChamberOfCommerceNumber { get; set; }
        public string EstablishmentChamberOfCommerceNumber { get; set; }
        public string ContractNumber { get; set; }
        /// <summary>
        /// Contract and discount periods are stored as separate nullable start and end dates, and
        /// nothing here checks that an end follows its start.
        /// </summary>
        public Nullable<System.DateTime> ContractStartDate { get; set; }
        public Nullable<System.DateTime> ContractEndDate { get; set; }
        public Nullable<System.DateTime> DiscountStartDate { get; set; }
        public Nullable<System.DateTime> DiscountEndDate { get; set; }
        public Nullable<decimal> RealisedDiscount { get; set; }
        public Nullable<decimal> RealisedRevenue { get; set; }
        /// <summary>
        /// ContactPersonString and InvoiceEmailAddressString hold text as it is given, not linked
        /// records.
        /// </summary>
        public string ContactPersonString { get; set; }
        public string InvoiceEmailAddressString { get; set; }
        public string Explanation { get; set; }
        public Nullable<int> NumberOfUnits { get; set; }
        public Nullable<int> NumberOfContracts { get; set; }
        public string ExternalId { get; set; }
        public Nullable<bool> UsageDiscountRegulation { get; set; }
        public Nullable<bool> Invoiced { get; set; }
        public string CreatedById { get; set; }
        public string ModifiedById { get; set; }
        public Nullable<System.DateTime> CreatedOn { get; set; }
        public Nullable<System.DateTime> LastModifiedOn { get; set; }
        public string MatchedProperty { get; set; }
        /// <summary>
        /// IsDuplicate and OriginalOrder are plain stored values, and the class does not detect
        /// duplicates itself.
        /// </summary>
        public Nullable<bool> IsDuplicate { get; set; }
        public Nullable<int> OriginalOrder { get; set; }

        public virtual MemberBenefitAction MemberBenefitAction { get; set; }
        public virtual Party Party { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual ContractDetail ContractDetail { get; set; }

        /// <summary>
        /// Returns OrganizationName when it has text, else object's ToString, which gives the
        /// runtime type name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.OrganizationName))
            {
                return this.OrganizationName;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
