/*
 * Describes one mutation log row for LINQ to SQL, each property marked Column being a column of
 * the same name in the LogMutation table.
 */
using System;
using System.Data.Linq.Mapping;
using System.Xml.Linq;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// A row of the mutation log as the MutationLoggingDataContext writes and reads it.
    /// </summary>
    [Table(Name = "LogMutation")]
    [IgnoreInCodeCoverage]
    public class LogMutation
    {
        /// <summary>
        /// Id is the only key column, so rows are told apart by it alone.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public DateTime? TimeStamp { get; set; }

        [Column]
        public string Customer { get; set; }

        [Column]
        public string User { get; set; }

        [Column]
        public string Url { get; set; }

        [Column]
        public string Operation { get; set; }

        [Column]
        public string Type { get; set; }

        [Column]
        public string TypeName { get; set; }

        /// <summary>
        /// BusinessObjectId and SessionId are plain Guids, so their columns cannot be read back as
        /// NULL, unlike TimeStamp and CurrentUserId.
        /// </summary>
        [Column]
        public Guid BusinessObjectId { get; set; }

        [Column]
        public string DisplayName { get; set; }

        /// <summary>
        /// Held as an XElement, the type LINQ to SQL maps to an xml column.
        /// </summary>
        [Column]
        public XElement MutationDetails { get; set; }

        [Column]
        public Guid SessionId { get; set; }

        [Column]
        public Guid? CurrentUserId { get; set; }
    }
}
