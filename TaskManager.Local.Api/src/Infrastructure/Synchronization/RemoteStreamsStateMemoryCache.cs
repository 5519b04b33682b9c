/*
 * Keeps fetched remote changes for one user at a time in memory. A reader-writer lock lets reads
 * overlap while writes are exclusive, and a Set for another user replaces the single slot.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class RemoteStreamsStateMemoryCache : IStoreRemoteStreamsState
{
    private readonly ReaderWriterLockSlim _lock = new();
    private Id<User> _cachedForUserId;
    private StreamTypesRemoteChanges? _changes;

    public StreamTypesRemoteChanges? Get(Id<User> userId)
    {
        _lock.EnterReadLock();
        try
        {
            // A read for any user other than the last one set returns null. For example, after
            // Set(A, x), Get(B) is null and Get(A) is x.
            return _cachedForUserId == userId ? _changes : null;
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    public bool HasAnyDataForUser(Id<User> userId)
    {
        _lock.EnterReadLock();
        try
        {
            return _cachedForUserId == userId && _changes != null;
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    public void Set(Id<User> userId, StreamTypesRemoteChanges? changes)
    {
        _lock.EnterWriteLock();
        try
        {
            _changes = changes;
            _cachedForUserId = userId;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// The slot stays bound to this user but holds no changes, so HasAnyDataForUser then returns
    /// false for it.
    /// </summary>
    public void Invalidate(Id<User> userId)
    {
        Set(userId, null);
    }
}
