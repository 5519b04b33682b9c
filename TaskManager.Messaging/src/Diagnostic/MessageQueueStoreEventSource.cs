/*
 * Event source with a single incrementing counter for stored messages.
 * SqlServerMessagesQueue.Enqueue bumps it after each successful store, and the counter reports the
 * amount added since the last polling interval.
 */
namespace TaskManager.Messaging.Diagnostic;

using System.Diagnostics.Tracing;

[EventSource(Name = SourceName)]
public sealed class MessageQueueStoreEventSource : EventSource
{
    public const string SourceName = "ping-messages-queue-store";

    public const string CountersStoredMessages = "Stored messages count";

    public static readonly MessageQueueStoreEventSource Instance = new();

    private readonly IncrementingEventCounter _storedMessagesCounter;

    /// <summary>
    /// The private constructor keeps Instance the only object, and the counter is bound to it when
    /// created.
    /// </summary>
    private MessageQueueStoreEventSource()
    {
        _storedMessagesCounter = new IncrementingEventCounter(CountersStoredMessages, this)
        {
            DisplayName = CountersStoredMessages
        };
    }

    /// <summary>
    /// Adds eventsCount to the running total reported in the next interval.
    /// </summary>
    public void IncrementStoredMessagesCount(int eventsCount)
    {
        _storedMessagesCounter.Increment(eventsCount);
    }
}
