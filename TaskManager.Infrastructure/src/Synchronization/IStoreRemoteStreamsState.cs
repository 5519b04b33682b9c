/*
 * Per-user store of remote stream changes with get, set and invalidate calls. HasAnyDataForUser
 * lets callers check whether data exists before calling Get.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Infrastructure.Synchronization;

public interface IStoreRemoteStreamsState
{
    StreamTypesRemoteChanges Get(Id<User> userId);

    bool HasAnyDataForUser(Id<User> userId);

    void Set(Id<User> userId, StreamTypesRemoteChanges changes);

    void Invalidate(Id<User> userId);
}
