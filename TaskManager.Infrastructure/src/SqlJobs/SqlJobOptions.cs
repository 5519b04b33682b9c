/*
 * Optional settings for a SQL job: its command timeout and which outcomes trigger notifications.
 */
namespace TaskManager.Infrastructure.SqlJobs;

public class SqlJobOptions
{
    public TimeSpan? CommandTimeout { get; set; }

    public bool NotifyAfterSuccessExecution { get; set; }

    public bool NotifyAfterFailedExecution { get; set; }
}
