/*
 * Builds an ICommandsEventsReversalQuery from a sequence of event-sourcing commands.
 */
namespace TaskManager.Infrastructure.Commands;

public interface IBuildCommandEventsReversalQuery
{
    ICommandsEventsReversalQuery Build(IEnumerable<TaskManager.EventSourcing.Commands.ICommand> commands);
}
