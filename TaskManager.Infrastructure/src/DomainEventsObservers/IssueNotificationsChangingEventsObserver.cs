/*
 * Buffers events that change an issue's notifications, grouped by issue id in arrival order, as
 * they reach When. AcceptChanges hands the buffer off and sends one UpdateIssueNotifications
 * command per issue with that issue's events, through a dispatcher built from those same events.
 * Revert acts only on IssueCreatedV3, sending RemoveIssueNotifications for that issue at once.
 * Every command is sent by blocking on SendAsync, so each has finished before the method returns.
 */
using TaskManager.Common;
using System.Collections.ObjectModel;
using TaskManager.Application;
using TaskManager.Application.IssueNotifications;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class
    IssueNotificationsChangingEventsObserver : LocalChangesBasedPolicyEventsObserver<IssueNotificationsChangingEventsObserver>
{
    private readonly IBuildLocalPolicyCommandsDispatcher _commandsDispatcherBuilder;

    /// <summary>
    /// Holds the events gathered since the last AcceptChanges that went past the reprocessing
    /// check. It is replaced with a fresh dictionary, not cleared.
    /// </summary>
    private IDictionary<Id<Issue>, IList<IEvent>> _notificationsChangingEvents;

    public IssueNotificationsChangingEventsObserver(UserProfile userProfile,
        IBuildLocalPolicyCommandsDispatcher commandsDispatcherBuilder,
        IViewRepositoryOptions viewRepositoryOptions)
        : base(userProfile, viewRepositoryOptions)
    {
        _commandsDispatcherBuilder = commandsDispatcherBuilder;
        _notificationsChangingEvents = new Dictionary<Id<Issue>, IList<IEvent>>();
    }

    protected override void When(IEvent @event, EventOrigin origin)
    {
        if (@event is IChangeIssueNotifications changeIssueNotifications)
        {
            HandleNotificationsChange(changeIssueNotifications);
        }
    }

    private void HandleNotificationsChange(IChangeIssueNotifications notificationsChangingEvent)
    {
        var issueId = notificationsChangingEvent.GetIssueId();
        // The list for an issue is created on that issue's first event, and later events for it
        // append in order.
        if (!_notificationsChangingEvents.TryGetValue(issueId, out var events))
        {
            events = new List<IEvent>();
            _notificationsChangingEvents.Add(issueId, events);
        }

        events.Add(notificationsChangingEvent);
    }

    public void Revert(IEvent @event)
    {
        if (@event is IssueCreatedV3 issueCreated)
        {
            var commandsDispatcher = _commandsDispatcherBuilder.BuildForEvent(UserProfile, issueCreated);
            // Wait blocks until the command has completed, and a failure surfaces as an
            // AggregateException.
            commandsDispatcher.SendAsync(new RemoveIssueNotifications
            {
                IssueId = issueCreated.Id
            }).Wait();
        }
    }

    public override void AcceptChanges()
    {
        base.AcceptChanges();

        // While reprocessing, the method returns before the swap, so buffered events stay in the
        // dictionary and are sent by the next AcceptChanges that runs outside this mode.
        if (_isInReprocessingEventsMode)
        {
            return;
        }

        // Swaps in an empty dictionary and takes the old one, so events recorded while these
        // commands are sent go into the new buffer, not the one being iterated.
        var changes = Interlocked.Exchange(ref _notificationsChangingEvents,
            new Dictionary<Id<Issue>, IList<IEvent>>());
        foreach (var (issueId, events) in changes)
        {
            if (events.Any())
            {
                // The read-only wrapper over the same list goes both to the dispatcher builder and
                // into the command, so both see the same events.
                IReadOnlyCollection<IEvent> readOnlyCollection = new ReadOnlyCollection<IEvent>(events);
                var commandsDispatcher = _commandsDispatcherBuilder.BuildForEvents(UserProfile, readOnlyCollection);
                commandsDispatcher.SendAsync(new UpdateIssueNotifications
                {
                    IssueId = issueId,
                    Events = readOnlyCollection,
                }).Wait();
            }
        }
    }
}
