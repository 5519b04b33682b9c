/*
 * Fetch-remote-changes phase that takes the changes only from the local remote-streams cache.
 * Execute first requires a profile with credentials and with synchronization enabled. It then
 * reads the cached StreamTypesRemoteChanges for that user inside a timing scope from
 * FetchCachedRemoteChangesEventsSource. A cache miss returns the same failed result as the two
 * guards, so only the log output tells the three cases apart. The nested Log class builds each
 * message delegate once with LoggerMessage.Define.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class FetchCachedRemoteChangesPhase : IFetchRemoteChangesPhase
{
    private readonly UserProfile _profile;
    private readonly ILogger _logger;
    private readonly IStoreRemoteStreamsState _remoteStreamsStateCache;
    
    public FetchCachedRemoteChangesPhase(IStoreRemoteStreamsState remoteStreamsStateCache, UserProfile profile, ICreateFetchCachedRemoteChangesPhaseLogger loggerFactory)
    {
        _remoteStreamsStateCache = remoteStreamsStateCache;
        _profile = profile;
        _logger = loggerFactory.Create();
    }

    public PhaseResult<StreamTypesRemoteChanges> Execute(StateSynchronizationContext context)
    {
        // The `?.` combined with `!= true` turns a null profile into a failure as well:
        // null?.HasCredentials is null, and null != true holds, so a missing profile is logged as
        // a logged-out user.
        if (_profile?.HasCredentials != true)
        {
            Log.UserLoggedOut(_logger);
            return Failed();
        }

        if (_profile?.HasSynchronizationEnabled != true)
        {
            Log.SynchronizationDisabled(_logger, _profile?.UserId);
            return Failed();
        }

        // The `!` holds because the first guard already returned on a null profile. The using
        // scope disposes the timing observer on both return paths below, so cache misses are timed
        // too.
        using (FetchCachedRemoteChangesEventsSource.Instance.Observe("userId", _profile!.UserId))
        {
            Log.FetchingDataCache(_logger);
            
            StreamTypesRemoteChanges? remoteChanges = _remoteStreamsStateCache.Get(_profile.UserId);
            // Null means nothing is cached for this user, for example after
            // CachedRemoteChangesApplicabilityValidator has invalidated the entry.
            if (remoteChanges is null)
            {
                Log.NoDataAvailable(_logger);
                return Failed();
            }
            
            Log.DataFetched(_logger);
            return Success(remoteChanges);
        }
    }
    
    private PhaseResult<StreamTypesRemoteChanges> Success(StreamTypesRemoteChanges result)
    {
        // Success is reported as Executed together with the cached changes. Callers receive
        // exactly the object held in the cache.
        return new PhaseResult<StreamTypesRemoteChanges>(PhaseExecutionStatus.Executed, result);
    }

    private PhaseResult<StreamTypesRemoteChanges> Failed()
    {
        return PhaseResult.Failed<StreamTypesRemoteChanges>();
    }

    /// <summary>
    /// Every message uses event id 0 and is told apart by its event name. The delegates are static,
    /// so the templates are parsed only once per process.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger, Exception?> _userLoggedOutMessage =
            LoggerMessage.Define(
                LogLevel.Debug, new EventId(0, nameof(UserLoggedOut)), "User logged out, returning");
        
        private static readonly Action<ILogger, Exception?> _fetchingDataCacheMessage =
            LoggerMessage.Define(
                LogLevel.Trace, new EventId(0, nameof(FetchingDataCache)), "Fetching data from cache");
        
        private static readonly Action<ILogger, Exception?> _noDataAvailableMessage =
            LoggerMessage.Define(
                LogLevel.Debug, new EventId(0, nameof(NoDataAvailable)), "No cached remote stream heads available");
        
        private static readonly Action<ILogger, Exception?> _dataFetchedMessage =
            LoggerMessage.Define(
                LogLevel.Debug, new EventId(0, nameof(DataFetched)), "Fetched remote changes from cache");
        
        /// <summary>
        /// This is the only message with a parameter, which fills the {userId} placeholder.
        /// </summary>
        private static readonly Action<ILogger, Id<User>, Exception?> _synchronizationDisabledMessage =
            LoggerMessage.Define<Id<User>>(
                LogLevel.Trace, new EventId(0, nameof(SynchronizationDisabled)), "User profile has synchronization turned off (old client version): {userId}");
        
        public static void UserLoggedOut(ILogger logger)
        {
            _userLoggedOutMessage(logger, null);
        }

        public static void FetchingDataCache(ILogger logger)
        {
            _fetchingDataCacheMessage(logger, null);
        }

        public static void NoDataAvailable(ILogger logger)
        {
            _noDataAvailableMessage(logger, null);
        }

        public static void DataFetched(ILogger logger)
        {
            _dataFetchedMessage(logger, null);
        }

        public static void SynchronizationDisabled(ILogger logger, Id<User>? userId)
        {
            // A null id is replaced by Id<User>.Unknown so the template always receives a value.
            _synchronizationDisabledMessage(logger, userId ?? Id<User>.Unknown, null);
        }
    }
}
