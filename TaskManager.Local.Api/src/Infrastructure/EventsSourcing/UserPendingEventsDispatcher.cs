/*
 * Specializes PendingEventsDispatcher without adding behaviour, passing the dequeue source, logger
 * and root lifetime scope straight to the base constructor.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.EventSourcing.Queue;
using TaskManager.Infrastructure.EventsQueue;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing;

public class UserPendingEventsDispatcher : PendingEventsDispatcher
{
    public UserPendingEventsDispatcher(
        IDequeueEvent eventsQueue,
        ILogger<PendingEventsDispatcher> logger,
        ILifetimeScope rootScope)
        : base(eventsQueue, logger, rootScope)
    {
    }
}
