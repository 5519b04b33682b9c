/*
 * Applies an event id to an event-sourced entity.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Events;

public interface IApplyEventId
{
    void Apply(IEventSourcedEntity entity);
}
