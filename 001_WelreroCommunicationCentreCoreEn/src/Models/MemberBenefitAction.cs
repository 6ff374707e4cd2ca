/*
 * Represents one member benefit action for a year, with an optional quarter and half-year, a
 * dataset type and an edit status. It is linked to an optional product and contract and owns its
 * MemberBenefitRecord rows. It does not derive from BaseEntity, so it has no mutation lists and no
 * IsCurrent.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;

    public partial class MemberBenefitAction
    {
        /// <summary>
        /// Records starts empty so rows can be added to a new action directly.
        /// </summary>
        public MemberBenefitAction()
        {
            this.Records = new HashSet<MemberBenefitRecord>();
        }

        public int Number { get; set; }
        public Nullable<int> Quarter { get; set; }
        public Nullable<int> HalfYear { get; set; }
        public int Year { get; set; }
        public Nullable<int> EditStatus { get; set; }
        public Nullable<System.DateTime> DateCompleted { get; set; }
        public int DatasetType { get; set; }
        public string CreatedById { get; set; }
        public string ModifiedById { get; set; }
        public Nullable<System.DateTime> CreatedOn { get; set; }
        public Nullable<System.DateTime> LastModifiedOn { get; set; }
        public string Description { get; set; }
        public System.Guid Id { get; set; }
        public Nullable<System.Guid> ProductId { get; set; }
        public Nullable<System.Guid> ContractId { get; set; }

        public virtual ICollection<MemberBenefitRecord> Records { get; set; }
        /// <summary>
        /// Original points to another MemberBenefitAction, and no key property for it is declared
        /// in this class.
        /// </summary>
        public virtual MemberBenefitAction Original { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual Product Product { get; set; }
        public string EnrichedDescription { get; set; }

        /// <summary>
        /// Returns Description when it has text, else object's ToString, which gives the runtime
        /// type name. EnrichedDescription plays no part here.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Description))
            {
                return this.Description;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
