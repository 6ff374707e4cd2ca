/*
 * Join entity pairing one Status with one Reason, with its own Guid key alongside both foreign
 * keys.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class StatusReason
    {
        public Guid Id { get; set; }
        public Guid StatusId { get; set; }
        public Guid ReasonId { get; set; }
        public virtual Reason Reason { get; set; }
        public virtual Status Status { get; set; }
    }
}
