/*
 * Like the local variant, except that AppendSourceEvent and BuildForEvent also take an
 * EventOrigin. Build needs only the UserProfile, and there is no overload for several events.
 */
using TaskManager.Application;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public interface IBuildPolicyCommandsDispatcher
{
    void AppendSourceEvent(IEvent @event, EventOrigin origin);

    IDispatchCommand BuildForEvent(UserProfile userProfile, EventOrigin origin, IEvent @event);

    IDispatchCommand Build(UserProfile userProfile);
}
