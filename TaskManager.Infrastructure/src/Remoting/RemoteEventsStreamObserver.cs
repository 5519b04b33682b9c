/*
 * Collects which users' remote event streams have changed and signals a waiting consumer. The
 * state is static, so all instances share one id set and one AutoResetEvent. NotifyChanged records
 * an id and sets the event, and each read of ChangedStreamsOwnersIdentifiers removes and returns
 * the ids it snapshots.
 */
using System.Collections.Concurrent;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Remoting;

public class RemoteEventsStreamObserver : IObserveRemoteEventsStreams<Id<User>>
{
    static RemoteEventsStreamObserver()
    {
        WaitHandle = new AutoResetEvent(false);
        ChangedUserIds = new ConcurrentDictionary<Id<User>, bool>();
    }
    
    private static AutoResetEvent WaitHandle { get; }
    private static ConcurrentDictionary<Id<User>, bool> ChangedUserIds { get; }
    public IEnumerable<Id<User>> ChangedStreamsOwnersIdentifiers
    {
        get
        {
            var consumedChangedUserIds = new List<Id<User>>(ChangedUserIds.Keys);
            foreach (Id<User> userId in consumedChangedUserIds)
            {
                ChangedUserIds.TryRemove(userId, out bool removed);
            }

            return consumedChangedUserIds;
        }
    }

    public WaitHandle StreamsChangedSignal => WaitHandle;
    
    public void NotifyChanged(Id<User> streamOwner)
    {
        // The bool value only makes the dictionary act as a set, so repeated notifications for one
        // user collapse into a single id.
        ChangedUserIds.AddOrUpdate(streamOwner, true, (x, y) => true);
        WaitHandle.Set();
    }
}
