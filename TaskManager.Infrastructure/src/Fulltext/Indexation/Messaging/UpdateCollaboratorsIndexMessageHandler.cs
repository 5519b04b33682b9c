/*
 * Applies an incremental change to one user's collaborator index. The message lists the ids to
 * index and the ids to remove. Ids to index are looked up in the materialized view and written,
 * and ids to remove are turned into stub view items and passed to Delete. Both steps are timed
 * together and logged as a partial indexation.
 */
using System.Diagnostics;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Fulltext.Indexation.Contacts;
using TaskManager.Infrastructure.Messaging;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Messaging;

public partial class UpdateCollaboratorsIndexMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory)
    : UserScopedMessageHandler<UpdateCollaboratorsIndexMessage>(rootScope, profiles, loggerFactory)
{
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Collaborators");

    protected override void Process(UserProfile userProfile, UpdateCollaboratorsIndexMessage message)
    {
        using var userScope = GetUserScope(userProfile);

        var indexerFactory = userScope.Resolve<ICreateContactsFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // The ids are copied to an array once, so the filter below checks a fixed set. If the list
        // is empty, no rows match.
        var collaboratorsIds = message.CollaboratorsToIndex.ToArray();

        // Ids that have no row in the view simply match nothing, so they are not indexed.
        var collaborators = readContext
            .View<CollaboratorViewItem>()
            .Where(x => collaboratorsIds.Contains(x.CollaboratorId))
            .ToList();

        using var indexer = indexerFactory.CreateForUser(userProfile);

        var stopwatch = Stopwatch.StartNew();

        // Index runs before Delete. An id found in both lists is written first and then handed to
        // Delete.
        indexer.Index(collaborators);
        // Delete takes view items, so each removed id becomes a stub that carries only the id and
        // the current user as owner.
        indexer.Delete(message.CollaboratorsToRemoveFromIndex
            .Select(x => new CollaboratorViewItem
            {
                CollaboratorId = x,
                OwnerUserId = userProfile.UserId
            })
        );

        stopwatch.Stop();

        Log.IndexationTime(_indexationLogger, stopwatch.Elapsed);
    }

    private partial class Log
    {
        [LoggerMessage(
            Level = LogLevel.Debug,
            EventId = 0,
            Message = "Partial indexation of collaborators took: {ReindexationTimeMillis}ms"
        )]
        private static partial void IndexationTime(ILogger logger, double reindexationTimeMillis);

        /// <summary>
        /// Converts the elapsed TimeSpan to milliseconds for the generated Debug-level method.
        /// </summary>
        public static void IndexationTime(ILogger logger, TimeSpan reindexationTime)
            => IndexationTime(logger, reindexationTime.TotalMilliseconds);
    }
}
