using System;
using System.Data.Linq.Mapping;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// A property of a business object type whose changes are logged. Two instances are equal when
    /// they name the same business object and property.
    /// </summary>
    [Table(Name = "MonitoredProperty")]
    [IgnoreInCodeCoverage]
    public class MonitoredProperty
    {
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public string BusinessObject { get; set; }

        [Column]
        public string Property { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as MonitoredProperty;
            return other != null && other.BusinessObject == BusinessObject && other.Property == Property;
        }

        public override int GetHashCode()
        {
            return (BusinessObject ?? "").GetHashCode() ^ (Property ?? "").GetHashCode();
        }
    }
}
