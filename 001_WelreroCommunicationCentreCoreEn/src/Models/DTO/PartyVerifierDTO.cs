/*
 * Verification note for one party, with its own audit stamps and a LockLogin flag. It holds both
 * the party id and the party object.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PartyVerifierDTO : BusinessObjectDTO
    {
        public Guid PartyId { get; set; }
        public string CreatedById { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public bool LockLogin { get; set; }
        public virtual PartyDTO Party { get; set; }
    }
}
