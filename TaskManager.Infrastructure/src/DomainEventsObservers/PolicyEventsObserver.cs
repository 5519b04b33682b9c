/*
 * Base for policy observers: it drops every event while the profile is uninitialized or the view
 * repository uses only the cache. Otherwise it drops external events and passes local ones to the
 * base Apply.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public abstract class PolicyEventsObserver<TObserver> : UserDomainEventsObserver<TObserver>
    where TObserver : IObserveDomainEvent
{
    /// <summary>
    /// Fixed at construction, so it does not change while this instance lives.
    /// </summary>
    protected readonly bool _isInReprocessingEventsMode;

    protected PolicyEventsObserver(UserProfile userProfile, IViewRepositoryOptions viewRepositoryOptions)
        : base(userProfile)
    {
        // A profile that is not yet initialized is treated as the user's first logon.
        var isFirstLogon = userProfile.IsInitialized == false;

        var isInDataCreationMode = viewRepositoryOptions.UseOnlyCache;

        _isInReprocessingEventsMode = isFirstLogon || isInDataCreationMode;
    }

    public override void Apply(IEvent @event, EventOrigin origin)
    {
        // Both reprocessing and external origin stop the event before the base Apply runs, so no
        // policy action is taken for it.
        if (_isInReprocessingEventsMode || origin == EventOrigin.External)
        {
            return;
        }

        base.Apply(@event, origin);
    }
}
