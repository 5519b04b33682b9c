namespace TaskManager.Infrastructure.Synchronization;

/// <summary>
/// Incomplete means work remains after this pass.
/// </summary>
public enum SynchronizationState
{
    Completed,
    Incomplete,
    Pending,
    /// <summary>The name some callers use for Pending.</summary>
    UpdatesPending = Pending
}
