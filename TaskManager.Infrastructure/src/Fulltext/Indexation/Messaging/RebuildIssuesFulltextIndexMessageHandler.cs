/*
 * Rebuilds one user's issue full-text index from scratch. Process resolves the issue indexer
 * factory and a materialized-view read context from a per-user scope, loads every IssueDetailsView
 * row and passes the whole list to a fresh rebuilder. Only the Index call is timed, and its
 * duration is logged at Debug level through the generated Log methods.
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

public partial class RebuildIssuesFulltextIndexMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory) : UserScopedMessageHandler<RebuildIssuesFulltextIndexMessage>(rootScope, profiles, loggerFactory)
{
    /// <summary>
    /// Uses a category shared by all issue indexing handlers, so rebuild, reindex and partial
    /// update timings appear together.
    /// </summary>
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Issues");

    protected override void Process(UserProfile userProfile, RebuildIssuesFulltextIndexMessage message)
    {
        // Everything resolved below belongs to this user's scope, which is disposed last because
        // it is declared first.
        using var userScope = GetUserScope(userProfile);

        var indexerFactory = userScope.Resolve<ICreateIssueFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // An empty view produces an empty list, and that empty list is still passed to the
        // rebuilder.
        var issues = readContext.View<IssueDetailsView>().ToList();

        using var indexer = indexerFactory.CreateIndexRebuilderForUser(userProfile);

        // The stopwatch starts after reading and after the rebuilder is created, so it measures
        // only the indexing work.
        var stopwatch = Stopwatch.StartNew();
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
        /// TotalMilliseconds is fractional, so times under one millisecond still log a value, such
        /// as 0.4.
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
