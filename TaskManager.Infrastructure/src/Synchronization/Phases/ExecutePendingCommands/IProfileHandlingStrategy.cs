/*
 * Predicate reporting whether a given UserProfile is allowed.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface IProfileHandlingStrategy
{
    bool IsAllowed(UserProfile profile);
}
