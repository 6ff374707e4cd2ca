/*
 * Audit record of one operation on a business object. It holds when the operation happened, by
 * which user and customer, through which URL, and on which type and object. The change details are
 * free text, and the session and current-user ids are optional.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class LogMutationDTO
    {
        public Guid Id { get; set; }

        public DateTime? TimeStamp { get; set; }

        public string Customer { get; set; }

        public string User { get; set; }

        public string Url { get; set; }

        public string Operation { get; set; }

        public string Type { get; set; }

        public string TypeName { get; set; }

        public Guid BusinessObjectId { get; set; }

        public string DisplayName { get; set; }

        public string MutationDetails { get; set; }

        public Guid? SessionId { get; set; }

        public Guid? CurrentUserId { get; set; }

    }
}
