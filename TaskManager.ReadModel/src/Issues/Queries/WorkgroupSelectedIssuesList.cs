/*
 * Builds the ordered list items for chosen issues in one workgroup, as seen by a given user.
 * Issues are limited to those that are not locked, belong to the workgroup and are among the
 * selected ids; their related data is then queried. Comment reactions, comment mentions and
 * watchers are each loaded separately into per-issue lookups. Each issue row is mapped through
 * IssueDataMapper with its three lookup entries, then wrapped with its sort order, list attach
 * time and received time.
 */
using TaskManager.Common.ReadModel;
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using Queryable = TaskManager.ReadModel.Issues.Queryable.Queryable;

namespace TaskManager.ReadModel.Issues.Queries;

public class WorkgroupSelectedIssuesList(
    string userId,
    string workgroupId,
    string[] selectedItemsIds)
    : IAsyncQuery<IReadOnlyCollection<OrderedIssueListItem>>
{
    /// <summary>
    /// The user id is handed to IssueDataMapper for every item built.
    /// </summary>
    private readonly string _userId = userId;
    private readonly string _workgroupId = workgroupId;
    private readonly string[] _selectedItemsIds = selectedItemsIds;

    /// <summary>
    /// Execution also takes a thumbnail URL generator, which is passed to the mapper for attachment
    /// thumbnails.
    /// </summary>
    public async Task<IReadOnlyCollection<OrderedIssueListItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        var issuesDetails = readContext.View<IssueDetailsView>();
        var projectDetails = readContext.View<ProjectDetailsView>();

        var notLockedIssues = issuesDetails.NotLockedIssues(projectDetails);
        // Locked-project filtering comes first, then workgroup and selection filtering. Every
        // later query is built from this same narrowed set of issues.
        var activeWorkgroupIssues = notLockedIssues.SelectedWorkgroupIssues(_workgroupId, _selectedItemsIds);

        // This query is only composed here. It executes after the three lookups below have been
        // awaited.
        var activeWorkgroupIssuesQuery = readContext.IssuesRelatedData(activeWorkgroupIssues);

        var issuesCommentsReactions = activeWorkgroupIssues.IssuesCommentsReactions(readContext.View<CommentReactionsView>());
        // The reactions, mentions and watchers queries are each awaited one after another, and
        // each result is keyed by issue id for the mapping step.
        var commentReactionsByIssues = await issuesCommentsReactions.ToLookupByIssueIdAsync();

        var issuesCommentsMentions = activeWorkgroupIssues.IssuesCommentsMentions(readContext.View<CommentMentionsView>());
        var commentMentionsByIssues = await issuesCommentsMentions.ToLookupByIssueIdAsync();

        var issuesWatchers = activeWorkgroupIssues.IssuesWatchers(readContext.View<IssueWatchersView>());
        var watchersByIssues = await issuesWatchers.ToLookupByIssueIdAsync();

        // The issue rows are fully loaded first, then mapped with PLINQ. Because AsOrdered is not
        // used, the output order is not tied to the input order; ordering information travels in
        // each item's SortOrder.
        return (await activeWorkgroupIssuesQuery.ToListAsync())
           .AsParallel()
           .Select((IssueRelatedData issueData)
                => new OrderedIssueListItem(IssueDataMapper.BuildIssueData(_userId,
                        attachmentThumbnailsUrlGenerator,
                        issueData,
                        commentReactionsByIssues[issueData.Issue.Id],
                        commentMentionsByIssues[issueData.Issue.Id],
                        watchersByIssues[issueData.Issue.Id]),
                    issueData.SortOrder,
                    issueData.AttachedToListAt,
                    issueData.ReceivedAt)
               ).ToList();
    }
}
