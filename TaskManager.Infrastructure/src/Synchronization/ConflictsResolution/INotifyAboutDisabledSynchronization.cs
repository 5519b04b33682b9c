/*
 * Asynchronously notifies, for one user id, that synchronization was disabled, passing along the
 * push-changes phase result.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public interface INotifyAboutDisabledSynchronization
{
    Task Notify(Id<User> userId, PhaseResult<IPushChangesData> data);
}
