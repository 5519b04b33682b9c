/*
 * Loads the issues with the given ids and returns one item per issue, with its data and every list
 * it is attached to. The details view is narrowed to the ids and joined with list assignations and
 * related data. Comment reactions, comment mentions and watchers for the same issues are each
 * loaded into a lookup keyed by issue id. The main rows, one per issue and list, are then grouped
 * in memory by issue id.
 */
using Microsoft.EntityFrameworkCore;

using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class IssuesDataQuery : IAsyncQuery<IReadOnlyCollection<IssueDataWithListsAssignations>> {
    private readonly string userId;
    private readonly string[] issueIds;

    public IssuesDataQuery(string userId, string[] issueIds) {
        this.userId = userId;
        this.issueIds = issueIds;
    }

    public async Task<IReadOnlyCollection<IssueDataWithListsAssignations>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator) {

        // Contains on the id array is sent to the database as a set filter, so an empty array
        // selects no issues and yields an empty result.
        var selectedIssues = readContext.View<IssueDetailsView>()
            .Where(x => issueIds.Contains(x.Id));

        var listsAssignations = readContext.View<IssueListsAssignationsView>();

        var query = Queryable.Queryable.IssuesWithDefaultListsAssignationsIfEmpty(selectedIssues, listsAssignations);

        var issuesQuery = Queryable.Queryable.IssuesRelatedData(readContext, query);

        // The three lookups are built from query, so they cover the same selected issues, and they
        // are awaited one after another on the same context.
        var commentReactionsByIssues = await IssueComments.Queryable.Queryable.IssuesCommentsReactions(
                query,
                readContext.View<CommentReactionsView>())
            .ToLookupByIssueIdAsync();

        var commentMentionsByIssues = await IssueComments.Queryable.Queryable.IssuesCommentsMentions(
                query,
                readContext.View<CommentMentionsView>())
            .ToLookupByIssueIdAsync();

        var watchersByIssues = await IssueWatchers.Queryable.Queryable.IssuesWatchers(
                query,
                readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        // Grouping runs in parallel in memory without AsOrdered, so the returned items do not
        // follow the order of the rows.
        return (await issuesQuery.ToListAsync())
            .AsParallel()
            .GroupBy(x => x.Issue.Id)
            .Select(g => {
                // All rows of a group share one issue id, so the first row supplies the issue data
                // while every row adds one list assignation.
                var first = g.First();
                var last = g.First();

                // SpecifyKind only labels the stored ReceivedAt as UTC without shifting its value,
                // and a missing value stays null.
                return new IssueDataWithListsAssignations() {
                    Data = IssueDataMapper.BuildIssueData(
                        userId,
                        attachmentThumbnailsUrlGenerator,
                        first,
                        commentReactionsByIssues[first.Issue.Id],
                        commentMentionsByIssues[first.Issue.Id],
                        watchersByIssues[first.Issue.Id]),

                    AttachedToLists = g.Select(v => new IssueDataWithListsAssignations.ListAssignation(
                        v.ListName,
                        v.SortOrder,
                        v.AttachedToListAt)).ToList(),

                    ReceivedAt = last.ReceivedAt is null ? null : DateTime.SpecifyKind(last.ReceivedAt.Value, DateTimeKind.Utc),
                };
            })
            .ToList();
    }
}
