/*
 * Re-indexes all of one user's issues in their existing index. Process reads every
 * IssueDetailsView row from a per-user read context, creates the standard indexer, clears it with
 * DeleteAll and then writes the loaded issues. The combined duration of the clear and the write is
 * logged.
 */
using System.Diagnostics;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Fulltext.Indexation.Issues;
using TaskManager.Infrastructure.Messaging;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Messaging;

public partial class ReindexIssuesMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory) : UserScopedMessageHandler<ReindexIssuesMessage>(rootScope, profiles, loggerFactory)
{
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Issues");

    protected override void Process(UserProfile userProfile, ReindexIssuesMessage message)
    {
        using var userScope = GetUserScope(userProfile);

        // This handler uses the issue indexer factory, not the contacts one used by the
        // collaborator handlers.
        var indexerFactory = userScope.Resolve<ICreateIssueFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // Issues are loaded before the indexer is created, so a failed read leaves the index
        // untouched.
        var issues = readContext.View<IssueDetailsView>().ToList();

        using var indexer = indexerFactory.CreateForUser(userProfile);

        // Timing starts after the read, so only the delete and index calls are measured.
        var stopwatch = Stopwatch.StartNew();

        // Clearing comes first so that issues gone from the view are not left behind; Index then
        // writes the full current list.
        indexer.DeleteAll();
        indexer.Index(issues);

        stopwatch.Stop();

        Log.IndexationTime(_indexationLogger, stopwatch.Elapsed);
    }

    private partial class Log
    {
        [LoggerMessage(
            Level = LogLevel.Debug,
            EventId = 0,
            Message = "Reindexation of issues took: {ReindexationTimeMillis}ms"
        )]
        private static partial void IndexationTime(ILogger logger, double reindexationTimeMillis);

        /// <summary>
        /// The wrapper passes TotalMilliseconds to the generated Debug-level method.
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
