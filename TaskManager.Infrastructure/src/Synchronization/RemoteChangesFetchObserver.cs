/*
 * Records which users had remote changes fetched and wakes a waiting thread. The id set and the
 * signal are static, so all instances share them. NotifyChanged adds the user and sets an
 * auto-reset event. IdentifiersWithFetchedData hands out and removes the pending ids.
 */
using TaskManager.Infrastructure.Commands;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization
{
    public class RemoteChangesFetchObserver : IObserveRemoteChangesFetch<Id<User>>
    {
        private static ConcurrentDictionary<Id<User>, bool> ChangedUserIds;
        private static AutoResetEvent WaitHandle { get; }

        static RemoteChangesFetchObserver()
        {
            WaitHandle = new AutoResetEvent(false);
            ChangedUserIds = new ConcurrentDictionary<Id<User>, bool>();
        }

        public WaitHandle RemoteChangesFetchedSignal => WaitHandle;

        public IEnumerable<Id<User>> IdentifiersWithFetchedData
        {
            get
            {
                // Returns only the ids this call removed, so with concurrent readers each id goes
                // to one of them. ToList forces the removals immediately. Repeated notifications
                // for one user before a read collapse into a single entry.
                return ChangedUserIds.Keys.Where(userId => ChangedUserIds.TryRemove(userId, out _)).ToList();
            }
        }

        public void NotifyChanged(Id<User> userId)
        {
            ChangedUserIds.TryAdd(userId, true);

            // AutoResetEvent releases one waiter and resets, so several notifications before
            // anyone waits leave a single signal.
            WaitHandle.Set();
        }
    }
}
