/*
 * Hands out execution group ids to commands in the order they run. A command that carries its own
 * group id keeps it, and all other commands share an automatically created id until
 * CommandsGroupSize of them have received it.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public partial class ExecutePendingCommandsPhase
{
    /// <summary>
    /// Responsibility assign command to group identifier. Either the identifier assigned to command manually explicitly
    /// or automatically when identifier is empty.
    /// </summary>
    private class CommandExecutionGroupAssigner : IAssignCommandExecutionGroupId
    {
        private CommandGroupId _currentGroupId;
        private int _assignedCommandsCount;
        
        public CommandExecutionGroupAssigner()
        {
            ResetCurrentGroupId();
        }

        /// <summary>
        /// Example with CommandsGroupSize 49: calls 1 to 49 return the same id, and call 50 finds
        /// the count at 49, creates a new id and restarts counting at 1. A command with its own id
        /// also closes the current automatic group.
        /// </summary>
        public CommandGroupId AssignGroupId(ICommand command)
        {
            if (command.GroupId != CommandGroupId.Empty)
            {
                ResetCurrentGroupId();
                return command.GroupId;
            }

            if (_assignedCommandsCount >= CommandsGroupSize)
            {
                ResetCurrentGroupId();
            }
            
            _assignedCommandsCount += 1;
            return _currentGroupId;
        }
        
        private void ResetCurrentGroupId()
        {
            _currentGroupId = CommandGroupId.New();
            _assignedCommandsCount = 0;
        }
    }
}
