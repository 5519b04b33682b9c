/*
 * Outcome values a remote push can report. Offline is value zero, so it is also the enum's default
 * value.
 */
namespace TaskManager.Infrastructure.Commands;

public enum PushResult
{
    Offline,
    Pushed,
    Pending,
    Cancelled,
    Failed,
    CesLocked
}
