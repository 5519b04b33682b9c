/*
 * Builds an IDispatchCommand for a UserProfile in one of three ways: for one event, for several
 * events, or from the profile alone. AppendSourceEvent takes source events one at a time.
 */
using TaskManager.Application;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public interface IBuildLocalPolicyCommandsDispatcher
{
    void AppendSourceEvent(IEvent @event);

    IDispatchCommand BuildForEvent(UserProfile userProfile, IEvent @event);

    IDispatchCommand BuildForEvents(UserProfile userProfile, IEnumerable<IEvent> events);

    IDispatchCommand Build(UserProfile userProfile);
}
