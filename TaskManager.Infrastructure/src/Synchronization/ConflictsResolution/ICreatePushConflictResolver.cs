/*
 * Creates push-conflict resolvers of two kinds: one that reverts conflicting changes and one that
 * disables synchronization.
 */
namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public interface ICreatePushConflictResolver
{
    IResolvePushConflict CreateRevertConflictingChangesResolver();

    IResolvePushConflict CreateDisableSynchronizationResolver();
}
