/*
 * Holds two shared profile checks: Forbid admits only a non-null, initialized profile, and Allow
 * admits any non-null profile. The private constructor keeps the holder itself from being
 * instantiated.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public class UninitializedProfileHandlingStrategy
{
    private UninitializedProfileHandlingStrategy()
    {
    }

    public static readonly IProfileHandlingStrategy Forbid = new ForbidUninitializedProfileHandlingStrategy();
    public static readonly IProfileHandlingStrategy Allow = new AllowUninitializedProfileHandlingStrategy();

    private class ForbidUninitializedProfileHandlingStrategy : IProfileHandlingStrategy
    {
        public bool IsAllowed(UserProfile profile)
        {
            // A null profile yields false through the null-coalescing default.
            return profile?.IsInitialized ?? false;
        }
    }

    private class AllowUninitializedProfileHandlingStrategy : IProfileHandlingStrategy
    {
        public bool IsAllowed(UserProfile profile)
        {
            return profile != null;
        }
    }
}
