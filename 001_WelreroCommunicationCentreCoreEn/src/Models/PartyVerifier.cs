/*
 * Records a verifier entry for one party, with audit stamps, a description and a LockLogin flag.
 * PartyId and the Party navigation tie it to its owner, which lists it in Party.PartyVerifiers.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class PartyVerifier : BaseEntity, IBusinessObject
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this Party Verifier
        /// </summary>
        /// <returns>this.Party.SortName or base.ToString()</returns>
        public override string ToString()
        {

            // Falls back when Party is not loaded or its SortName is null or empty. The party's
            // SortName is used instead of the party's own ToString.
            return this.Party != null && !string.IsNullOrEmpty(this.Party.SortName) ? this.Party.SortName : base.ToString();

        }
        public Guid Id { get; set; }

        public Guid PartyId { get; set; }

        public string CreatedById { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedById { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public string Description { get; set; }

        public bool LockLogin { get; set; }

        public virtual Party Party { get; set; }
    }
}
