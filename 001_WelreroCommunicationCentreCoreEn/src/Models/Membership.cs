/*
 * A contract detail that adds a membership type and a status, and labels itself by the inherited
 * ObjectName or by its type's name.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using Extensions;

    public partial class Membership : ContractDetail
    {
        public System.Guid? MembershipTypeId { get; set; }
        public System.Guid? StatusId { get; set; }

        public virtual MembershipType MembershipType { get; set; }
        public virtual Status Status { get; set; }

        /// <summary>
        /// When ObjectName has text, this defers to ContractDetail's ToString. Without it, the
        /// loaded MembershipType's Name is used, and when there is neither, the result is the empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.ObjectName))
            {
                result = base.ToString();
            }
            else if (this.MembershipType != null)
            {
                result = this.MembershipType.Name;
            }
            else
            {
                result = "";
            }

            return result;
        }
    }
}
