/*
 * Creates a disposable ISynchronizationScope for one UserProfile.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization;

public interface ICreateSynchronizationScope
{
    ISynchronizationScope Create(UserProfile profile);
}
