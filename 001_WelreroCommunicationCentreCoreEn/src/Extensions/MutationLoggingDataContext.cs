/*
 * A LINQ to SQL DataContext that exposes the LogMutations and MonitoredProperties tables. Tables
 * and columns are mapped from the entity classes' attributes.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    [Database(Name = "TalvoLix_MutationLogging")]
    [IgnoreInCodeCoverage]
    public class MutationLoggingDataContext : DataContext
    {
        /// <summary>
        /// Constructors without a MappingSource use the shared static attribute mapping.
        /// </summary>
        public MutationLoggingDataContext(string connection) :
                base(connection, mappingSource)
        {
        }

        public MutationLoggingDataContext(System.Data.IDbConnection connection) :
                base(connection, mappingSource)
        {
        }

        public MutationLoggingDataContext(string connection, MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public MutationLoggingDataContext(System.Data.IDbConnection connection, MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// A single static instance is shared by all contexts.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        public Table<LogMutation> LogMutations
        {
            get
            {
                return this.GetTable<LogMutation>();
            }
        }

        public Table<MonitoredProperty> MonitoredProperties
        {
            get
            {
                return this.GetTable<MonitoredProperty>();
            }
        }
    }
}
