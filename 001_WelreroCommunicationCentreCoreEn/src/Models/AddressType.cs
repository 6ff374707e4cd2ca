/*
 * Names one kind of address, optionally tied to a communication channel by CommunicationChannelId.
 * Address.ToString passes this Name to the address formatter.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class AddressType : BaseEntity, IBusinessObject
    {
        public System.Guid Id { get; set; }
        public Nullable<System.Guid> CommunicationChannelId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }

        public override string ToString()
        {
            // An empty or null Name falls back to BaseEntity's ToString, so the result is never
            // blank.
            var res = string.IsNullOrEmpty(Name) ? base.ToString() : Name;

            return res;
        }
    }
}
