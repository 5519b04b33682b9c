/*
 * Hands out the named loggers used by the synchronization loop, one iteration and each phase. Each
 * creator interface is implemented explicitly, so the single ILoggerFactory-backed instance can be
 * injected under any of those interfaces. Each Create call returns a logger whose category names
 * its area. The iteration creator also supplies a separate performance category that receives the
 * step timing entries. The shared factory field is protected, so derived types can create further
 * categories from the same ILoggerFactory.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Synchronization.ConflictsResolution;
using TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges;

namespace TaskManager.Infrastructure.Synchronization
{
    public class SynchronizationLoopLoggerFactory : ICreateSynchronizationLoopLogger, ICreateSynchronizationIterationLogger, ICreateExecutePendingCommandsPhaseLogger, ICreatePushChangesPhaseLogger, ICreateDirectFetchRemotePhaseLogger, ICreateChangesReversalPhaseLogger, ICreateMergeRemoteChangesPhaseLogger, ICreateDeleteUnobtainableStreamsPhaseLogger, ICreatePushConflictResolverLogger
    {
        protected readonly ILoggerFactory _loggerFactory;
        
        public SynchronizationLoopLoggerFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Explicit implementations give each interface its own Create, even though every method
        /// has the same signature.
        /// </summary>
        ILogger ICreateSynchronizationLoopLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Loop");
        ILogger ICreateSynchronizationIterationLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Loop.Iteration");
        /// <summary>
        /// The Performance prefix keeps timing entries in their own category, apart from the
        /// iteration's own messages.
        /// </summary>
        ILogger ICreateSynchronizationIterationLogger.CreatePerformanceLogger() => _loggerFactory.CreateLogger("Performance.Synchronization.Loop.Iteration");
        ILogger ICreateExecutePendingCommandsPhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.Execute");
        ILogger ICreatePushChangesPhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.Push");
        ILogger ICreateDirectFetchRemotePhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.DirectFetchRemoteData");
        ILogger ICreateChangesReversalPhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.ChangesReversal");
        ILogger ICreateMergeRemoteChangesPhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.MergeRemoteChanges");
        ILogger ICreateDeleteUnobtainableStreamsPhaseLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.DeleteUnobtainableStream");

        ILogger ICreatePushConflictResolverLogger.Create() => _loggerFactory.CreateLogger("Synchronization.Phases.Push.ConflictResolver");
    }
}
