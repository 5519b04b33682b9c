/*
 * Lists the issues that one user watches, either the unresolved or the resolved ones, as contract
 * issue data. ExecuteAsync finds issues through the watchers view and derives a list-assignation
 * query from them. That query drives the loads of comment reactions, mentions and watchers keyed
 * by issue id, and then the load of related issue data. Each loaded row is mapped with those
 * lookups.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.WorkgroupContexts.Calculators;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class WatchedIssuesQuery : IAsyncQuery<IEnumerable<Contract.IssueData>>
{
    /// <summary>
    /// Active keeps every watched issue whose state is not Resolved; Completed keeps only the
    /// Resolved ones.
    /// </summary>
    public enum WatchIssueState
    {
        Active,
        Completed
    }

    /// <summary>
    /// Selects the watcher rows through which issues are found; it can differ from _userId, which
    /// is only handed to the mapper.
    /// </summary>
    private readonly string _watcherUserId;
    private readonly string _userId;
    private readonly WatchIssueState _issueState;

    public WatchedIssuesQuery(string watcherUserId, string userId, WatchIssueState issueState)
    {
        _watcherUserId = watcherUserId;
        _userId = userId;
        _issueState = issueState;
    }
    public async Task<IEnumerable<Contract.IssueData>> ExecuteAsync(IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        var issuesDetailsViewQueryable = readContext.View<IssueDetailsView>();

        var issuesFromWatchersOfCurrentUser = issuesDetailsViewQueryable
        .Join(readContext.View<IssueWatchersView>(),
        issue => issue.Id,
        watcher => watcher.IssueId,
        (issue, watcher) => new {issue, watcher})
        .Where(x => x.watcher.WatcherUserId == _watcherUserId)
        .Select(x => x.issue);

        // Any other value, such as an undefined number cast to the enum, throws ArgumentException
        // before any database call runs, because the queries above are not yet executed.
        var queryableIssues = _issueState switch
        {
            WatchIssueState.Active => issuesFromWatchersOfCurrentUser.Where(x => x.State != IssueState.Resolved),
            WatchIssueState.Completed => issuesFromWatchersOfCurrentUser.Where(x => x.State == IssueState.Resolved),
            _ => throw new ArgumentException("WatchIssueState is not valid")
        };

        // Pairs each selected issue with the null context name; this one query then serves as the
        // issue filter for the three lookups and for the related-data load.
        var issueListAssignationQuery = queryableIssues.Select(i => new IssueListAssignation
        {
            IssueId = i.Id,
            ListName = WorkgroupContextCalculator.NullContextName
        });

        // The lookups are awaited one after another, so each runs as its own query on the same
        // read context, one at a time.
        var commentReactionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsReactions(issueListAssignationQuery, readContext.View<CommentReactionsView>()).ToLookupByIssueIdAsync();

        var commentMentionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsMentions(issueListAssignationQuery, readContext.View<CommentMentionsView>()).ToLookupByIssueIdAsync();

        var watchersByIssues = await IssueWatchers.Queryable.Queryable
            .IssuesWatchers(issueListAssignationQuery, readContext.View<IssueWatchersView>()).ToLookupByIssueIdAsync();


        var issueListItemQuery = await Issues.Queryable.Queryable.IssuesRelatedData(readContext, issueListAssignationQuery).ToListAsync();

        // Mapping runs in parallel in memory after all loads finish; each row reads its reactions,
        // mentions and watchers from the lookups by its issue id.
        var issues = issueListItemQuery
            .AsParallel()
            .Select(issueData =>
                TaskManager.ReadModel.Issues.Mappers.IssueDataMapper.BuildIssueData(
                    _userId,
                    attachmentThumbnailsUrlGenerator,
                    issueData,
                    commentReactionsByIssues[issueData.Issue.Id],
                    commentMentionsByIssues[issueData.Issue.Id],
                    watchersByIssues[issueData.Issue.Id]
                )
            ).ToList();
        return issues;
    }

}
