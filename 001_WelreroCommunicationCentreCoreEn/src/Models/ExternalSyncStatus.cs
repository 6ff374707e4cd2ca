/*
 * Holds one record of syncing with an external system, optionally linked to an invoice and a party
 * through nullable foreign keys beside their navigation properties, and inherits the mutation
 * lists from BaseEntity. Its ToString shows the stored API response when there is one.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class ExternalSyncStatus : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public Guid? ExternalSystemId { get; set; }
        public Guid? InvoiceId { get; set; }
        public Guid? PartyId { get; set; }
        public string SyncStatus { get; set; }
        public DateTime? SyncTimestamp { get; set; }
        public string ApiResponse { get; set; }
        public string ExternalId { get; set; }
        public Guid? BusinessObjectId { get; set; }
        public string CreatedById { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }

        public virtual ExternalSystem ExternalSystem { get; set; }
        public virtual Invoice Invoice { get; set; }
        public virtual Party Party { get; set; }

        /// <summary>
        /// Returns ApiResponse when it has text; a null or empty response falls back to object's
        /// ToString, because BaseEntity does not override it, which gives the runtime type name.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.ApiResponse))
            {
                result = this.ApiResponse;
            }
            else
            {
                result = base.ToString();
            }

            return result;
        }
    }
}
