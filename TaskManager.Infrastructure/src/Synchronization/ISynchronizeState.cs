/*
 * Runs one synchronization for a given context and returns its result.
 */
namespace TaskManager.Infrastructure.Synchronization;

public interface ISynchronizeState
{
    ISynchronizationResult PerformSynchronization(StateSynchronizationContext context);
}
