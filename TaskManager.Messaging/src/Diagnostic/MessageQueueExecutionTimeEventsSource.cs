/*
 * Event source published under SourceName, built on ExecutionTimeObserverEventsSource. Its shared
 * Instance is what PersistableMessagesBus.Dispatch uses to measure each message it handles.
 */
namespace TaskManager.Messaging.Diagnostic;

using Common.Performance.EventCounters;
using System.Diagnostics.Tracing;

[EventSource(Name = SourceName)]
public sealed class MessageQueueExecutionTimeEventsSource : ExecutionTimeObserverEventsSource
{
    public const string SourceName = "ping-messages-queue-execution";

    public static readonly MessageQueueExecutionTimeEventsSource Instance = new();

    public MessageQueueExecutionTimeEventsSource()
    {
    }
}
