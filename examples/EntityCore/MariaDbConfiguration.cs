using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Text.RegularExpressions;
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
    /// MySql.Data.Entity 6.9.5 also writes a string's Contains, StartsWith or EndsWith of a variable
    /// as a LIKE on the parameter's name in quotes ('%p__linq__0%'), which matches nothing; the
    /// interceptor below puts the parameter itself in that pattern.
    /// </summary>
    public class MariaDbConfiguration : MySqlEFConfiguration
    {
        public MariaDbConfiguration()
        {
            SetExecutionStrategy(MySqlProviderInvariantName.ProviderName, () => new BufferingExecutionStrategy());
            AddInterceptor(new LikeParameterInterceptor());
        }

        private class LikeParameterInterceptor : DbCommandInterceptor
        {
            private static readonly Regex QuotedParameterName = new Regex(@"'(%?)(p__linq__\d+)(%?)'");

            public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => UseParameters(command);

            public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => UseParameters(command);

            private static void UseParameters(DbCommand command)
            {
                command.CommandText = QuotedParameterName.Replace(command.CommandText, match => command.Parameters.Contains(match.Groups[2].Value)
                    ? string.Format("CONCAT('{0}', @{1}, '{2}')", match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value)
                    : match.Value);
            }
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
