/*
 * Rebuilds one user's collaborator full-text index from scratch when a rebuild message arrives.
 * Process opens a per-user scope, reads every collaborator row from the materialized views, passes
 * them to a rebuilder from the contacts indexer factory, and logs how long indexing took. The
 * nested Log class holds the source-generated logging methods.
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

public partial class RebuildCollaboratorsFulltextIndexMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory)
    : UserScopedMessageHandler<RebuildCollaboratorsFulltextIndexMessage>(rootScope, profiles, loggerFactory)
{
    /// <summary>
    /// Uses a fixed category instead of the class name, so every collaborator handler here writes
    /// its timings under one category that can be filtered on its own.
    /// </summary>
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Collaborators");

    protected override void Process(UserProfile userProfile, RebuildCollaboratorsFulltextIndexMessage message)
    {
        // The factory, read context and indexer all come from this scope. The using declarations
        // dispose them in reverse order when the method exits: the indexer first, then the read
        // context, then the scope.
        using var userScope = GetUserScope(userProfile);

        var indexerFactory = userScope.Resolve<ICreateContactsFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // ToList loads every row into memory before the rebuilder is created, so the database read
        // is not part of the timed section.
        var collaborators = readContext.View<CollaboratorViewItem>().ToList();

        using var indexer = indexerFactory.CreateIndexRebuilderForUser(userProfile);

        var stopwatch = Stopwatch.StartNew();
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
        /// Converts the elapsed time to milliseconds for the generated method; for example, a
        /// TimeSpan of 1.25 seconds is logged as 1250.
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
