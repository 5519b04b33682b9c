namespace TaskManager.Infrastructure.SqlJobs;

/// <summary>
/// A SqlTextJob run once an hour, with no command timeout and no notifications.
/// </summary>
public class SqlJob : SqlTextJob
{
    public static readonly TimeSpan DefaultRepeatsEvery = TimeSpan.FromHours(1);

    public SqlJob(string jobName, string queryText)
        : base(jobName, queryText, DefaultRepeatsEvery)
    {
    }
}
