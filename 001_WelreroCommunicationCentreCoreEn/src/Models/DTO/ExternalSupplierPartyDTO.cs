/*
 * Maps a party within one administration to the identifier an external supplier uses for it. Id
 * and ExternalSupplierId are ints, while the party and administration are Guids.
 */
using System;
using System.ComponentModel;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class ExternalSupplierPartyDTO
    {
        public int Id { get; set; }
        public Guid PartyId { get; set; }
        public Guid AdministrationId { get; set; }
        [DisplayName(@"Extern id")]
        public string ExternalId { get; set; }
        public int ExternalSupplierId { get; set; }
    }
}
