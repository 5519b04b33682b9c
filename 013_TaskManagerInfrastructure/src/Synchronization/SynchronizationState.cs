namespace TaskManager.Infrastructure.Synchronization;

/// <summary>
/// Incomplete means work remains after this pass.
/// </summary>
public enum SynchronizationState
{
    Completed,
    Incomplete,
    Pending
}
