/*
 * Base for observers that act on behalf of one user, keeping the UserProfile passed at
 * construction for derived observers to read.
 */
using TaskManager.Application;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public abstract class UserDomainEventsObserver<TObserver> : DomainEventsObserver<TObserver>
    where TObserver : IObserveDomainEvent
{
    protected readonly UserProfile UserProfile;

    protected UserDomainEventsObserver(UserProfile userProfile)
    {
        UserProfile = userProfile;
    }
}
