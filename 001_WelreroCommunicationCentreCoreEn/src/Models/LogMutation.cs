/*
 * Entity recording one change to a business object: who made it, from which Url, the Operation,
 * the object's type and display name, and free-text MutationDetails.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class LogMutation
    {
        public System.Guid Id { get; set; }
        public Nullable<System.DateTime> TimeStamp { get; set; }
        public string Customer { get; set; }
        public string User { get; set; }
        public string Url { get; set; }
        public string Operation { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value stays Guid.Empty.
        /// </summary>
        public System.Guid BusinessObjectId { get; set; }
        public string DisplayName { get; set; }
        public string MutationDetails { get; set; }
        public Nullable<System.Guid> SessionId { get; set; }
        public Nullable<System.Guid> CurrentUserId { get; set; }
    }
}
