/*
 * Extends the base applicability validator so that a remote version mismatch also drops the cached
 * remote stream state for the profile's user and then tells observers of that user's remote
 * streams that they changed. The override only reacts when the base class calls it. The first five
 * constructor dependencies go straight to the base, and the last two serve only the mismatch hook.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class CachedRemoteChangesApplicabilityValidator : RemoteChangesApplicabilityValidator
{
    private readonly IStoreRemoteStreamsState _remoteStreamsStateCache;
    private readonly IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreamsObserver;
    
    public CachedRemoteChangesApplicabilityValidator(
        UserProfile profile, 
        IEnumerable<IMapEventStream> eventStreamMappers, 
        ICommittedStreamsStateRepository committedStreamsState, 
        ILoggerFactory loggerFactory, 
        IObserveRemoteChangesFetch<Id<User>> observeRemoteChangesFetch,
        IStoreRemoteStreamsState remoteStreamsStateCache,
        IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsObserver) : base(profile, eventStreamMappers, committedStreamsState, loggerFactory, observeRemoteChangesFetch)
    {
        _remoteStreamsStateCache = remoteStreamsStateCache;
        _remoteEventsStreamsObserver = remoteEventsStreamsObserver;
    }

    /// <summary>
    /// The cache is invalidated before observers are notified. An observer that reacts by reading
    /// the cache then finds no stale entry for this user and does not reuse state that the mismatch
    /// has just made invalid.
    /// </summary>
    protected override void OnVersionsMismatch()
    {
        Logger.LogDebug("Invalidating cache");
        
        _remoteStreamsStateCache.Invalidate(Profile.UserId);
        
        Logger.LogDebug("Cache invalidated");
        
        _remoteEventsStreamsObserver.NotifyChanged(Profile.UserId);
    }
}
