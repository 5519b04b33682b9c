/*
 * Message carrying the name of a SQL job that finished successfully and the time it finished.
 */
using TaskManager.Common.Messaging;

namespace TaskManager.Infrastructure.SqlJobs.Messaging;

public class JobExecutionSucceeded : Message
{
    private const string ReservedForDeserialization = "Reserved for deserialization";

    public string JobName { get; protected set; }

    public DateTime FinishedAt { get; protected set; }

    /// <summary>
    /// Marked obsolete as an error so code cannot call it at compile time, while a serializer can
    /// still reach it through reflection.
    /// </summary>
    [Obsolete(ReservedForDeserialization, true)]
    protected JobExecutionSucceeded()
    {
    }

    public JobExecutionSucceeded(string jobName, DateTime finishedAt)
    {
        JobName = jobName;
        FinishedAt = finishedAt;
    }
}
