/*
 * EventSource for synchronization timing, keyed by user id. Callers use the single static
 * Instance, and listeners subscribe to it by SOURCE_NAME.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization {
    [EventSource(Name = SOURCE_NAME)]
    public class StateSynchronizationEventsSource : ExecutionTimeObserverEventsSource<Id<User>> {
        public StateSynchronizationEventsSource() : base() { }
        
        public const string SOURCE_NAME = "ping-synchronization";
        public static readonly StateSynchronizationEventsSource Instance = new();
    }
}
