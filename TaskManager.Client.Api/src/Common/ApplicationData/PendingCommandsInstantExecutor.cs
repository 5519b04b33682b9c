/*
 * Runs the pending-commands phase immediately, synchronously and on the caller's thread whenever
 * execution is scheduled. Each call builds a fresh synchronization context from the cancellation
 * token, the state-change correlation token and the given profile's user id. It returns only once
 * the phase finishes.
 */
using TaskManager.Application;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    using Infrastructure = TaskManager.Infrastructure;

    public class PendingCommandsInstantExecutor : ISchedulePendingCommandsExecution
    {
        private readonly IExecutePendingCommandsPhase _executePendingCommandsPhase;

        public PendingCommandsInstantExecutor(IExecutePendingCommandsPhase executePendingCommandsPhase)
        {
            _executePendingCommandsPhase = executePendingCommandsPhase;
        }

        public void Schedule(CancellationToken cancellationToken, IStateChangeCorrelationToken stateChangeCorrelationToken, UserProfile userProfile)
        {
            var context = new Infrastructure.Synchronization.StateSynchronizationContext(cancellationToken, stateChangeCorrelationToken, userProfile.UserId);

            _executePendingCommandsPhase.Execute(context);
        }
    }
}
