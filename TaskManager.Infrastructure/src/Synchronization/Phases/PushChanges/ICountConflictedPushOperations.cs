/*
 * Declares a counter of conflicted push operations that can be incremented, reset and read.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface ICountConflictedPushOperations
{
    /// <returns>Current count</returns>
    int Increment();
    void Reset();
    int Value { get; }
}
