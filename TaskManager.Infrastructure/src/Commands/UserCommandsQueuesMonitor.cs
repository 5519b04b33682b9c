/*
 * Records which users' command queues changed and wakes a waiting consumer. NotifyChanged marks
 * the user id in a static dictionary and sets a static AutoResetEvent. A consumer waits on
 * QueueChangedSignal, then reads ChangedQueuesIdentifiers, which returns the marked ids and clears
 * them. Because both members are static, all instances share one set and one signal.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Commands
{
    public class UserCommandsQueuesMonitor : IObserveCommandsQueues<Id<User>>
    {
        private static AutoResetEvent WaitHandle { get; }
        private static ConcurrentDictionary<Id<User>, bool> ChangedUserIds { get; }

        static UserCommandsQueuesMonitor()
        {
            // After releasing one waiter the event resets, so several notifications before a wait
            // give one wake-up, but their ids still collect in the dictionary.
            WaitHandle = new AutoResetEvent(initialState: false);
            ChangedUserIds = new ConcurrentDictionary<Id<User>, bool>();
        }

        public WaitHandle QueueChangedSignal => WaitHandle;
        public IEnumerable<Id<User>> ChangedQueuesIdentifiers
        {
            get
            {
                // Reading consumes the ids: a second read returns nothing until another
                // notification. An id notified after its removal stays for the next read.
                var foundItems = new List<Id<User>>(ChangedUserIds.Keys);

                foreach (var item in foundItems)
                {
                    ChangedUserIds.TryRemove(item, out _);
                }

                return foundItems;
            }
        }

        public void NotifyChanged(Id<User> queueIdentifier)
        {
            // Used as a set whose value is always true, so repeated notifications for one user
            // collapse into a single entry.
            ChangedUserIds.AddOrUpdate(queueIdentifier, true, updateValueFactory: (_, _) => { return true; });
            WaitHandle.Set();
        }
    }
}
