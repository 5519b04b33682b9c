using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public partial class ExecutePendingCommandsPhase
{
    /// <summary>
    /// Responsible for assigning group identifier to command depends on command group id value.
    /// </summary>
    private interface IAssignCommandExecutionGroupId
    {
        /// <summary>
        /// Called once per peeked command, in queue order; the result depends on commands assigned
        /// earlier.
        /// </summary>
        CommandGroupId AssignGroupId(ICommand command);
    }
}
