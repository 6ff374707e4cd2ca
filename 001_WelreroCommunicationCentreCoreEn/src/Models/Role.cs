using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// Role is assigned to a party e.g. Editor, Supplier or CourseParticipant.
    ///  A Person or Organization obtains sense by playing a Role. A Person plays a role of e.g. Courier when registered in Delivery, role of programmer when administered in Party/Employee hiring or role of subscriber to Products.
    ///  Included complementary model elements: ID, Name, Description and ExternalIdentifier.
    /// </summary>
    public class Role : BaseEntity, ITransientBusinessObject, IBusinessObject, IAdministrationHolder
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this role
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

        public Role()
        {
            Employees = new HashSet<Employee>();
            Products = new HashSet<Product>();
            GroupMemberships = new HashSet<GroupMembership>();
            Participants = new HashSet<Participant>();
        }



        #region Non-Virtual properties

        /// <summary>
        /// Part of Business rules (Add Role to a Party): Role has unique Identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Part of Business rules (Add Role to a Party): Role has unique name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Part of Business rules (Add Role to a Party): Optional additional explanation.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Identification of the role in other (external) systems.
        /// </summary>
        public string ExternalId { get; set; }

        public string SortName { get; set; }

        public string Targets { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public Guid? TariffGroupId { get; set; }

        /// <summary>
        /// The id of the administration.
        /// </summary>
        public Guid? AdministrationId { get; set; }

        /// <summary>
        /// Normally contract takes the year
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
        #endregion

        #region Navigation Properties

        /// <summary>
        /// The administration to which this object belongs.
        /// </summary>
        public virtual Administration Administration { get; set; } 

        public virtual ICollection<Employee> Employees { get; set; } // (Employee)

        public virtual ICollection<Product> Products { get; set; }

        /// <summary>
        /// Released records condition values that belonging Conditions must belong and Amounts of correct Rule object be able to rate for this Role.
        /// Business rule: To facilitate the rating of a object a rule and all its conditions must be satisfied.
        /// </summary>
        public virtual TariffGroup TariffGroup { get; set; }

        public virtual ICollection<GroupMembership> GroupMemberships { get; set; }

        public virtual ICollection<Participant> Participants { get; set; }

        #endregion

    }
}
