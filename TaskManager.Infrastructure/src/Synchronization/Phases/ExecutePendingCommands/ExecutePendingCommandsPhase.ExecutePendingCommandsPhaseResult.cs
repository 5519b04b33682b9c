/*
 * Immutable outcome of one run of the phase, listing the commands that succeeded and the commands
 * that failed; each collection is empty rather than null.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public partial class ExecutePendingCommandsPhase
{
    private class ExecutePendingCommandsPhaseResult : IExecutePendingCommandsData
    {
        public IReadOnlyCollection<ICommand> SucceededCommands { get; } = Array.Empty<ICommand>();
        
        public IReadOnlyCollection<ICommand> FailedCommands { get; } = Array.Empty<ICommand>();

        /// <summary>
        /// Used by NoCommandsExecuted, and leaves both collections as empty arrays.
        /// </summary>
        private ExecutePendingCommandsPhaseResult(){}

        public ExecutePendingCommandsPhaseResult(IReadOnlyCollection<ICommand> succeededCommands, IReadOnlyCollection<ICommand> failedCommands)
        {
            SucceededCommands = succeededCommands ?? Array.Empty<ICommand>();
            FailedCommands = failedCommands ?? Array.Empty<ICommand>();
        }

        public static ExecutePendingCommandsPhaseResult NoCommandsExecuted() => new ExecutePendingCommandsPhaseResult();
    }
}
