/*
 * A product kind for memberships that lists the Membership records of this type.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System.Collections.Generic;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class MembershipType : Product
    {
        public virtual ICollection<Membership> Memberships { get; set; }

        /// <summary>
        /// Memberships starts as an empty HashSet.
        /// </summary>
        public MembershipType()
        {
            this.Memberships = new HashSet<Membership>();
        }

        /// <summary>
        /// Uses Name when it has text, else defers to Product's ToString.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.Name))
            {
                result = this.Name;
            }
            else
            {
                result = base.ToString();
            }

            return result;
        }
    }
}
