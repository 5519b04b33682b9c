/*
 * Background job that runs every 30 seconds through IntervalJobHostedService and drains the
 * archived-events removal queue for the current user profile. Each pass opens a lifetime scope for
 * that profile and resolves three services from it: the queue, the event remover and the
 * stream-version updater. It then handles queue items one at a time until Peek returns nothing or
 * cancellation is requested.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.DomainArchiving;
using TaskManager.Extensions.Hosting;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api.DomainArchiving;

public partial class ArchivedEventsRemovalHostedService : IntervalJobHostedService
{
    private readonly ILifetimeScope _parentScope;
    private readonly IUserProfilesService _profilesService;

    public ArchivedEventsRemovalHostedService(ILoggerFactory loggerFactory, ILifetimeScope parentScope, IUserProfilesService profilesService)
        : base(loggerFactory.CreateLogger("ArchivedEventsRemovalHostedService"), TimeSpan.FromSeconds(30))
    {
        _parentScope = parentScope;
        _profilesService = profilesService;
    }
    
    protected override void ExecuteJob(CancellationToken cancellationToken)
    {

        #region Resolving current profile

        var profile = _profilesService.GetCurrentUserProfile();
        // Without a current profile there is no user scope to resolve services from, so this pass
        // does nothing and the next interval tries again.
        if (profile is null) // No active user profile
        {
            return;
        }

        // The scope is disposed when ExecuteJob returns, so nothing resolved from it may be kept
        // beyond this pass.
        using var userScope = _parentScope.BeginUserLifetimeScope(profile);
        var removalQueue = userScope.Resolve<IArchivedEventsRemovalQueue>();
        var eventsRemoval = userScope.Resolve<IRemoveArchivedEvents>();
        var streamsUpdateService = userScope.Resolve<IUpdateStreamInitialVersion>();

        #endregion

        while (true)
        {
            var nextItem = removalQueue.Peek();
            // Cancellation is checked only between items, so an item that has started always gets
            // both its removal and its version update before the loop stops.
            if (nextItem is null || cancellationToken.IsCancellationRequested)
            {
                break;
            }
            
            Log.RemovingArchivedEvents(Logger, nextItem.ArchivingEventId, nextItem.StreamId, (string)profile.UserId);
            
            eventsRemoval.RemoveArchivedEvents(nextItem.StreamId, nextItem.ArchivedVersion, nextItem.ArchivingEventId);
            // The order matters. Events are deleted first, then the stream's initial version is
            // set one past the archived version (archived version 10 gives 11), and only then is
            // the item dequeued. If an earlier step throws, the item stays in the queue and Peek
            // returns it again.
            streamsUpdateService.UpdateInitialVersion(nextItem.StreamId, nextItem.ArchivedVersion + 1);
            // Now we can remove the item from the queue
            removalQueue.Dequeue(nextItem);
        }
        
    }
    
    private partial class Log
    {
        [LoggerMessage(
            Level = LogLevel.Debug,
            Message = "Removing archived events prior to event id {ArchivingEventId} from stream {StreamId} for user {UserId}"
        )]
        public static partial void RemovingArchivedEvents(ILogger logger, long archivingEventId, string streamId, string userId);
        
    }
    
}
