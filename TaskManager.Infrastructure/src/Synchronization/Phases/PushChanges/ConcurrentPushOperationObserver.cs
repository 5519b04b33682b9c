/*
 * Keeps one conflict counter per user, shared process-wide through a static dictionary behind a
 * singleton registry. Create returns the counter already stored for a user, or adds a new one, so
 * repeated calls for the same user share one count.
 */
using System.Collections.Concurrent;
using System.Threading;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges
{
    public class ConflictedPushOperationsCounter : ICountConflictedPushOperations
    {
        private int _counter;

        public int Increment() => Interlocked.Increment(ref _counter);

        /// <summary>
        /// Sets the count back to zero atomically, so it cannot interleave with a concurrent
        /// Increment.
        /// </summary>
        public void Reset() => Interlocked.Exchange(ref _counter, 0);

        /// <summary>
        /// Read without Interlocked, so it may briefly lag behind increments made on other threads.
        /// </summary>
        public int Value => _counter;
    }

    public class ConflictedPushOperationsCountersRegistry : ICreateConflictedPushOperationsCounter
    {
        private static readonly ConcurrentDictionary<Id<User>, ICountConflictedPushOperations> Counters
            = new ConcurrentDictionary<Id<User>, ICountConflictedPushOperations>();

        public static readonly ICreateConflictedPushOperationsCounter Instance = new ConflictedPushOperationsCountersRegistry();

        private ConflictedPushOperationsCountersRegistry()
        {
        }

        public ICountConflictedPushOperations Create(Id<User> userId)
        {
            // The lookup avoids allocating on the common path, and GetOrAdd resolves races:
            // concurrent callers receive the same stored instance, even if a spare counter was
            // constructed and discarded.
            if (!Counters.TryGetValue(userId, out var operationsObserver))
            {
                operationsObserver = Counters.GetOrAdd(userId, new ConflictedPushOperationsCounter());
            }

            return operationsObserver;
        }
    }
}
