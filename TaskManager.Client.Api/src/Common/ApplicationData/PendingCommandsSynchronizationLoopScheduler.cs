/*
 * Schedules pending commands by notifying the commands queue monitor that a user's queue changed;
 * whatever observes the monitor does the actual execution. It ignores all three arguments and
 * always uses the user id of the profile injected at construction.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Commands;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public class PendingCommandsSynchronizationLoopScheduler : ISchedulePendingCommandsExecution
    {
        private readonly IObserveCommandsQueues<Id<Domain.Users.User>> _commandsQueuesMonitor;
        private readonly UserProfile _profile;

        public PendingCommandsSynchronizationLoopScheduler(IObserveCommandsQueues<Id<Domain.Users.User>> commandsQueuesMonitor, UserProfile profile)
        {
            _commandsQueuesMonitor = commandsQueuesMonitor;
            _profile = profile;
        }

        public void Schedule(CancellationToken cancellationToken, IStateChangeCorrelationToken stateChangeCorrelationToken, UserProfile userProfile)
        {
            _commandsQueuesMonitor.NotifyChanged(_profile.UserId);
        }
    }
}
