/*
 * Reasons a pushed command can fail: its version changed, or any other error occurred.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public enum CommandFailReason
{
    VersionChanged,
    OtherError
}
