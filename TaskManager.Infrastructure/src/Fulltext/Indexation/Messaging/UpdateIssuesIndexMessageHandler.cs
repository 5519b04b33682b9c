/*
 * Applies an incremental change to one user's issue index. Issue ids from the message are matched
 * against IssueDetailsView rows and indexed. Ids marked for removal are wrapped as stub views and
 * passed to Delete. The time for both calls is logged as a partial indexation.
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

public partial class UpdateIssuesIndexMessageHandler(
    ILifetimeScope rootScope,
    IUserProfilesService profiles,
    ILoggerFactory loggerFactory)
    : UserScopedMessageHandler<UpdateIssuesIndexMessage>(rootScope, profiles, loggerFactory)
{
    private readonly ILogger _indexationLogger = loggerFactory.CreateLogger("Fulltext.Performance.Indexation.Issues");

    protected override void Process(UserProfile userProfile, UpdateIssuesIndexMessage message)
    {
        using var userScope = GetUserScope(userProfile);

        var indexerFactory = userScope.Resolve<ICreateIssueFulltextIndexer>();
        using var readContext = userScope.Resolve<ICreateMaterializedViewsReadContext>().Create();

        // The id list is materialized once so the filter works against a fixed array. Ids with no
        // matching view row are left out of indexing.
        var issuesIds = message.IssuesToIndex.ToArray();

        var issuesToIndex = readContext
            .View<IssueDetailsView>()
            .Where(x => issuesIds.Contains(x.Id))
            .ToList();

        using var indexer = indexerFactory.CreateForUser(userProfile);

        var stopwatch = Stopwatch.StartNew();

        // Indexing comes before deletion, so an id that appears in both lists is written and then
        // passed to Delete.
        indexer.Index(issuesToIndex);
        // Delete accepts IssueDetailsView items, so each removed id becomes a stub view whose only
        // value taken from the message is Id.
        indexer.Delete(message.IssuesToRemoveFromIndex
            .Select(x => new IssueDetailsView
            {
                Id = x,
                AssigneeId = "",
                OwnerUserId = ""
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
            Message = "Partial indexation of issues took: {ReindexationTimeMillis}ms"
        )]
        private static partial void IndexationTime(ILogger logger, double reindexationTimeMillis);


        /// <summary>
        /// Converts the elapsed time to milliseconds; for example, 2 seconds is logged as 2000.
        /// </summary>
        public static void IndexationTime(ILogger logger, TimeSpan reindexationTime)
            => IndexationTime(logger, reindexationTime.TotalMilliseconds);
    }
}
