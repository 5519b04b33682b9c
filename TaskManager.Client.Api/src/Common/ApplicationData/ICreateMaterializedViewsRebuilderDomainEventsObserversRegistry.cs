/*
 * Factory producing a domain-events observers registry used to rebuild materialized views.
 */
using TaskManager.EventSourcing.Events;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public interface ICreateMaterializedViewsRebuilderDomainEventsObserversRegistry
    {
        IDomainEventsObserversRegistry Create();
    }
}
