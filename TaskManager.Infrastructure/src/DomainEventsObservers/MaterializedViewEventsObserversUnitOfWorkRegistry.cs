/*
 * Wraps another observers registry and passes Dispose, Apply and Revert straight through to it.
 * The only added behaviour is in AcceptChanges, which first lets the inner registry accept the
 * change and then saves the materialized views unit of work. The save carries the same correlation
 * token as the accepted change. Because this class calls SaveChanges nowhere else, the unit of
 * work is saved only when changes are accepted.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class MaterializedViewEventsObserversUnitOfWorkRegistry : IDomainEventsObserversRegistry
{
    private readonly IDomainEventsObserversRegistry _innerRegistry;
    private readonly IMaterializedViewsUnitOfWork _materializedViewsUnitOfWork;

    public MaterializedViewEventsObserversUnitOfWorkRegistry(
        IDomainEventsObserversRegistry innerRegistry,
        IMaterializedViewsUnitOfWork materializedViewsUnitOfWork)
    {
        _innerRegistry = innerRegistry;
        _materializedViewsUnitOfWork = materializedViewsUnitOfWork;
    }

    /// <summary>
    /// Only the inner registry is disposed; the unit of work is not disposed here.
    /// </summary>
    public void Dispose()
    {
        _innerRegistry.Dispose();
    }

    public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin)
    {
        _innerRegistry.Apply(domainEvents, origin);
    }

    public void Revert(IEnumerable<IEvent> domainEvents)
    {
        _innerRegistry.Revert(domainEvents);
    }

    public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
    {
        // The inner registry accepts the change first, so if that call throws, SaveChanges is
        // never reached.
        _innerRegistry.AcceptChanges(changeDescriptor);
        _materializedViewsUnitOfWork.SaveChanges(new MaterializedViewsChangeDescriptor
        {
            CorrelationToken = changeDescriptor.CorrelationToken
        });
    }
}
