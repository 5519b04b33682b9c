/*
 * Extends the shared synchronization logger factory so it also creates the logger for the
 * fetch-cached-remote-data phase. It uses the base's logger factory with a fixed category name.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class LocalSynchronizationLoopLoggerFactory : SynchronizationLoopLoggerFactory, ICreateFetchCachedRemoteChangesPhaseLogger
{
    public LocalSynchronizationLoopLoggerFactory(ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
    }

    ILogger ICreateFetchCachedRemoteChangesPhaseLogger.Create()
    {
        return _loggerFactory.CreateLogger("Synchronization.Phases.FetchCachedRemoteData");
    }
}
