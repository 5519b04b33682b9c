/*
 * Reacts to applied events: each event that implements IArchiveStream queues removal of archived
 * events, keyed by the profile's user id and the event's stream id, version and event id.
 */
using TaskManager.Application;
using TaskManager.Application.DomainArchiving;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Local.Api.Infrastructure.DomainEventsObservers;

public class DomainArchivingObserver : PolicyEventsObserver<DomainArchivingObserver>
{
    private readonly IEnqueueArchivedEventsRemoval _archivedEventsRemovalQueue;

    public DomainArchivingObserver(
        UserProfile userProfile,
        IViewRepositoryOptions viewRepositoryOptions,
        IEnqueueArchivedEventsRemoval archivedEventsRemovalQueue) : base(userProfile, viewRepositoryOptions)
    {
        _archivedEventsRemovalQueue = archivedEventsRemovalQueue;
    }

    protected override void When(IEvent @event, EventOrigin origin)
    {
        // Any other event is ignored, and the origin argument is never consulted.
        if (@event is not IArchiveStream archivedEvent)
            return;

        _archivedEventsRemovalQueue.Enqueue(
            UserProfile.UserId,
            archivedEvent.StreamId,
            archivedEvent.Version,
            archivedEvent.EventId);
    }
}
