/*
 * Schedules pending commands for one user profile, taking a cancellation token, a state-change
 * correlation token and the profile.
 */
using System.Threading;
using TaskManager.Application;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public interface ISchedulePendingCommandsExecution
    {
        void Schedule(CancellationToken cancellationToken, IStateChangeCorrelationToken stateChangeCorrelationToken, UserProfile userProfile);
    }
}
