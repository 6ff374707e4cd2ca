/*
 * Entity for an external supplier: an int key, a name and the owning organization's Guid.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class ExternalSupplier
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Guid OrganizationId { get; set; }
    }
}
