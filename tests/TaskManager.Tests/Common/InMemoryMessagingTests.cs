/*
 * Checks the in-memory bus that AddInMemoryMessaging registers: a published IssueSeenMessage
 * reaches a subscribed handler as the same instance, and a handler removed before publishing is
 * not called. Delivery is awaited through a TaskCompletionSource with a ten-second limit, so the
 * test works whether the bus delivers synchronously or not.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.DependencyInjection;
using Xunit;

namespace TaskManager.Tests.Common;

public class InMemoryMessagingTests
{
    private class Subscriber
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
        /// thread that calls Handle.
        /// </summary>
        public readonly TaskCompletionSource<IssueSeenMessage> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Handle(IssueSeenMessage message) => Received.TrySetResult(message);
    }

    [Fact]
    public async Task PublishedMessage_ReachesTheSubscriber_UntilItUnsubscribes()
    {
        // As Program.cs registers messaging.
        using var services = new ServiceCollection().AddInMemoryMessaging().BuildServiceProvider();
        var bus = services.GetRequiredService<IMessageBus>();
        var publisher = services.GetRequiredService<IPublishMessage>();

        var subscriber = new Subscriber();
        bus.Subscribe<IssueSeenMessage>(subscriber.Handle);

        var message = new IssueSeenMessage("issue-1", "user-1", DateTime.UtcNow);
        publisher.Publish(message);

        Assert.Same(message, await subscriber.Received.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        var late = new Subscriber();
        bus.Subscribe<IssueSeenMessage>(late.Handle);
        bus.Unsubscribe<IssueSeenMessage>(late.Handle);
        publisher.Publish(new IssueSeenMessage("issue-2", "user-1", DateTime.UtcNow));

        // An absent delivery cannot be awaited, so the test waits 200 ms and then checks; a
        // delivery arriving later than that would go unnoticed.
        await Task.Delay(200);
        Assert.False(late.Received.Task.IsCompleted);
    }
}
