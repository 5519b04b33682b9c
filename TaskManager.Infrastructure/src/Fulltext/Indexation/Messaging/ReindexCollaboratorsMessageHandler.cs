/*
 * Re-indexes all of one user's collaborators in their existing index, rather than building a new
 * one. Process reads every collaborator view row, creates the ordinary per-user indexer, and calls
 * DeleteAllCollaborators and then Index on it. The timing of those two calls is logged through the
 * generated Log class.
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

public partial class ReindexCollaboratorsMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory)
    : UserScopedMessageHandler<ReindexCollaboratorsMessage>(rootScope, profiles, loggerFactory)
{
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Collaborators");

    protected override void Process(UserProfile userProfile, ReindexCollaboratorsMessage message)
    {
        using var userScope = GetUserScope(userProfile);

        var indexerFactory = userScope.Resolve<ICreateContactsFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // The full list is read before the indexer is created and before anything is deleted.
        var collaborators = readContext.View<CollaboratorViewItem>().ToList();

        // CreateForUser is used here, not CreateIndexRebuilderForUser, so the existing index is
        // worked on in place. That is why the explicit delete follows.
        using var indexer = indexerFactory.CreateForUser(userProfile);

        // The timed span covers both the delete and the index call, unlike the rebuild handler,
        // which times Index alone.
        var stopwatch = Stopwatch.StartNew();

        // Deletion runs before Index, so it cannot act on entries that Index is about to write.
        indexer.DeleteAllCollaborators();
        indexer.Index(collaborators);

        stopwatch.Stop();

        Log.IndexationTime(_indexationLogger, stopwatch.Elapsed);
    }

    private partial class Log
    {
        [LoggerMessage(
            Level = LogLevel.Debug,
            EventId = 0,
            Message = "Reindexation of collaborators took: {ReindexationTimeMillis}ms"
        )]
        private static partial void IndexationTime(ILogger logger, double reindexationTimeMillis);

        /// <summary>
        /// Logs under EventId 0, using the same Debug message text as the collaborator rebuild
        /// handler.
        /// </summary>
        public static void IndexationTime(ILogger logger, TimeSpan reindexationTime)
            => IndexationTime(logger, reindexationTime.TotalMilliseconds);

        [LoggerMessage(
            Level = LogLevel.Error,
            EventId = 1,
            Message = "Cannot remove old index {IndexPath}"
        )]
        private static partial void RemovingOldIndexFailedMessage(ILogger logger, string indexPath, Exception ex);

        public static void RemovingOldIndexFailed(ILogger logger, string indexPath, Exception ex)
            => RemovingOldIndexFailedMessage(logger, indexPath, ex);
    }
}
