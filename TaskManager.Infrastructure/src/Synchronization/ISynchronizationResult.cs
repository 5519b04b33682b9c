/*
 * Result of one synchronization: its final SynchronizationState and whether the user was
 * initialized.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization;

public interface ISynchronizationResult
{
    SynchronizationState State { get; }

    bool UserHasBeenInitialized { get; }
}
