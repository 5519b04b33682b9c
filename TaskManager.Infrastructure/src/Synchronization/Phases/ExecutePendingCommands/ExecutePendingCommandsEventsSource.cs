/*
 * Publishes timing events for the synchronization phase that executes pending commands, reusing
 * the execution-time observer base specialized to user ids; callers share the static Instance.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands
{
    /// <summary>
    /// Listeners subscribe by this name, so renaming SOURCE_NAME disconnects existing listeners.
    /// </summary>
    [EventSource(Name = SOURCE_NAME)]
    public class ExecutePendingCommandsEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
    {
        #region Statics

        /// <summary>
        /// Single shared source, created on first use of the class.
        /// </summary>
        public static readonly ExecutePendingCommandsEventsSource Instance =
            new ExecutePendingCommandsEventsSource();

        #endregion

        #region Constants

        public const string SOURCE_NAME = "ping-synchronization-execute";

        #endregion


        #region Constructors

        public ExecutePendingCommandsEventsSource(): base() { }
        #endregion
    }
}
