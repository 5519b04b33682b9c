/*
 * Applies a correlation id to an event-sourced entity, using the given command.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Events;

public interface IApplyCorrelationId
{
    void Apply(IEventSourcedEntity entity, ICommand command);
}
