namespace TaskManager.Infrastructure.Synchronization.Phases;

/// <summary>
/// Error differs from Failed; Incomplete means the phase ran only part of its work.
/// </summary>
public enum PhaseExecutionStatus
{
    Success,
    Failed,
    Error,
    Cancelled,
    Incomplete
}
