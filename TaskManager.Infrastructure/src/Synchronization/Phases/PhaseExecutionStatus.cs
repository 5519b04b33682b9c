namespace TaskManager.Infrastructure.Synchronization.Phases;

/// <summary>
/// Error differs from Failed; Incomplete means the phase ran only part of its work.
/// </summary>
public enum PhaseExecutionStatus
{
    Success,
    /// <summary>The name some callers use for Success.</summary>
    Executed = Success,
    Failed,
    Error,
    Cancelled,
    Incomplete
}
