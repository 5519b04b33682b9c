/*
 * Describes a SQL job as fixed command text run through Dapper on the connection it is given. Its
 * schedule comes from the constructor, and its timeout and notification flags come from
 * SqlJobOptions, all defaulting to off or null when no options are passed.
 */
using System.Data;
using Dapper;

namespace TaskManager.Infrastructure.SqlJobs;

public class SqlTextJob : ISqlJob
{
    private readonly string _queryText;
    private readonly int? _commandTimeout;

    public string Name { get; }

    public TimeSpan RepeatsEvery { get; }

    public bool NotifyAfterSuccessExecution { get; }

    public bool NotifyAfterFailedExecution { get; }

    public bool IsRunning { get; private set; }

    public SqlTextJob(string jobName, string queryText, TimeSpan repeatsEvery, SqlJobOptions? options = null)
    {
        Name = jobName;
        RepeatsEvery = repeatsEvery;
        _queryText = queryText;
        // The timeout is kept as whole seconds for Dapper. Convert.ToInt32 rounds, so 90.4 seconds
        // becomes 90, and a null option leaves the provider's default timeout.
        _commandTimeout = options?.CommandTimeout == null
            ? null
            : Convert.ToInt32(options.CommandTimeout.Value.TotalSeconds);
        NotifyAfterSuccessExecution = options?.NotifyAfterSuccessExecution ?? false;
        NotifyAfterFailedExecution = options?.NotifyAfterFailedExecution ?? false;
    }

    public async Task ExecuteAsync(IDbConnection db, CancellationToken cancellationToken)
    {
        // IsRunning is set before the command and cleared in finally, so a failing or cancelled
        // command does not leave the job marked as running.
        IsRunning = true;
        try
        {
            await db.ExecuteAsync(new CommandDefinition(_queryText, commandTimeout: _commandTimeout,
                cancellationToken: cancellationToken, flags: CommandFlags.Buffered));
        }
        finally
        {
            IsRunning = false;
        }
    }
}
