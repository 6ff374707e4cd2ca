/*
 * Links a Party to an ExternalSupplier under the supplier's own ExternalId.
 */
using System;

using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class ExternalSupplierParty
    {
        public int Id { get; set; }
        public string ExternalId { get; set; }
        public System.Guid PartyId { get; set; }
        public int ExternalSupplierId { get; set; }

        public virtual ExternalSupplier ExternalSupplier { get; set; }
        /// <summary>
        /// Party is left out of Newtonsoft JSON output, while ExternalSupplier is not ignored.
        /// </summary>
        [JsonIgnore]
        public virtual Party Party { get; set; }
    }
}
