using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.Entity;

namespace EntityCoreExample
{
    /// <summary>
    /// Entity Framework on the MariaDB stand-in for SQL Server (named by App.config). The part's
    /// facades map query results while lazy loading runs further queries on the same connection,
    /// which SQL Server allows (multiple active result sets) and MySql.Data does not. EF reads every
    /// query whole before its rows are used when the execution strategy says it retries on
    /// failure; this strategy says so and runs each operation once.
    /// </summary>
    public class MariaDbConfiguration : MySqlEFConfiguration
    {
        public MariaDbConfiguration()
        {
            SetExecutionStrategy(MySqlProviderInvariantName.ProviderName, () => new BufferingExecutionStrategy());
        }

        private class BufferingExecutionStrategy : IDbExecutionStrategy
        {
            public bool RetriesOnFailure => true;

            public void Execute(Action operation) => operation();

            public TResult Execute<TResult>(Func<TResult> operation) => operation();

            public Task ExecuteAsync(Func<Task> operation, CancellationToken cancellationToken) => operation();

            public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation, CancellationToken cancellationToken) => operation();
        }
    }
}
