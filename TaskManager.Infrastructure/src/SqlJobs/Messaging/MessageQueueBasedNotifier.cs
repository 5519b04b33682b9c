/*
 * Turns job completion callbacks into bus messages: a successful run publishes
 * JobExecutionSucceeded through the injected publisher.
 */
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Infrastructure.SqlJobs.Messaging;

public sealed class MessageQueueBasedNotifier : INotifyAfterJobExecution
{
    private readonly IPublishMessage _messages;

    public MessageQueueBasedNotifier(IPublishMessage messages)
    {
        _messages = messages;
    }

    public void NotifySuccess(string jobName, DateTime utcNow, TimeSpan swElapsed)
    {
        // Only the job name and the time go into the message; the elapsed time is not published.
        _messages.Publish(new JobExecutionSucceeded(jobName, utcNow));
    }

    public void NotifyFailed(string jobName, DateTime utcNow, TimeSpan swElapsed)
    {
    }
}
