/*
 * Returns one page, or all, of a workgroup's completed issues as ordered list items, optionally
 * narrowed by assignee, requester and workgroup context. ExecuteAsync stacks the optional filters
 * on the issue-details view and restricts the result to the workgroup's completed issues. It then
 * loads related data in a fixed sort order and optionally pages it, and loads comment reactions,
 * mentions and watchers keyed by issue id. Each loaded row is mapped with those lookups and
 * wrapped together with its sort fields.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.WorkgroupContexts.Views;
using TaskManager.ReadModel.WorkgroupContexts.Calculators;
using System;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.Issues.Contract;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace TaskManager.ReadModel.Issues.Queries;

public class WorkgroupCompletedIssuesListQuery : IAsyncQuery<IReadOnlyCollection<OrderedIssueListItem>>
{
    private readonly string _userId;
    private readonly string _workgroupId;
    private readonly bool _usePaging;
    private readonly int _pageIndex;
    private readonly string _assigneeId;
    private readonly string _requesterId;
    private readonly string _workgroupContextId;

    /// <summary>
    /// A null assignedTo, requestedBy or taggedAs means that field is not filtered; taggedAs is
    /// stored as a workgroup context id.
    /// </summary>
    public WorkgroupCompletedIssuesListQuery(string userId, string workgroupId, bool usePaging = true, int pageIndex = 0, string assignedTo = null,
        string requestedBy = null, string taggedAs = null)
    {
        _userId = userId;
        _workgroupId = workgroupId;
        _usePaging = usePaging;
        _pageIndex = pageIndex;
        _assigneeId = assignedTo;
        _requesterId = requestedBy;
        _workgroupContextId = taggedAs;
    }

    public async Task<IReadOnlyCollection<OrderedIssueListItem>> ExecuteAsync(IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        var viewQueryable = readContext.View<IssueDetailsView>();

        // Filters are applied in sequence to the same queryable, so setting several of them keeps
        // only issues that match all of them.
        if (_assigneeId != null)
            viewQueryable = Issues.Queryable.Queryable.IssuesWithSelectedAssignee(viewQueryable, _assigneeId);

        if (_requesterId != null)
            viewQueryable = Issues.Queryable.Queryable.IssuesWithSelectedRequester(viewQueryable, _requesterId);

        if (_workgroupContextId != null)
        {
            var workgroupContextIssuesQueryable = readContext.View<WorkgroupContextIssuesView>();

            viewQueryable = Issues.Queryable.Queryable.IssuesWithSelectedWorkgroupContext(viewQueryable, workgroupContextIssuesQueryable, _workgroupContextId);
        }


        var completedIssues = Issues.Queryable.Queryable
            .CompletedWorkgroupIssues(viewQueryable, _workgroupId);

        var completedWorkgroupIssuesQuery = SortIssues(Issues.Queryable.Queryable
            .IssuesRelatedData(readContext, completedIssues));

        // Paging is applied after sorting, with 100 items per page, so each page follows the sort
        // order.
        if (_usePaging)
            completedWorkgroupIssuesQuery = Issues.Queryable.Queryable.PagedIssueListItems(completedWorkgroupIssuesQuery, _pageIndex, 100);

        // These lookups are built from completedIssues, not from the paged query, so they cover
        // every filtered completed issue even when only one page is returned.
        var commentReactionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsReactions(completedIssues, readContext.View<CommentReactionsView>()).ToLookupByIssueIdAsync();

        var commentMentionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsMentions(completedIssues, readContext.View<CommentMentionsView>()).ToLookupByIssueIdAsync();

        var watchersByIssues = await IssueWatchers.Queryable.Queryable
            .IssuesWatchers(completedIssues, readContext.View<IssueWatchersView>()).ToLookupByIssueIdAsync();

        // Each item keeps SortOrder, AttachedToListAt and ReceivedAt beside the mapped data; the
        // parallel mapping runs in memory over the already loaded list.
        var issuesList = (await completedWorkgroupIssuesQuery
            .ToListAsync())
            .AsParallel()
            .Select(issueData =>
            new OrderedIssueListItem(
                    TaskManager.ReadModel.Issues.Mappers.IssueDataMapper.BuildIssueData(
                        _userId,
                        attachmentThumbnailsUrlGenerator,
                        issueData,
                        commentReactionsByIssues[issueData.Issue.Id],
                        commentMentionsByIssues[issueData.Issue.Id],
                        watchersByIssues[issueData.Issue.Id]
                    ),
                    issueData.SortOrder,
                    issueData.AttachedToListAt,
                    issueData.ReceivedAt)
            ).ToList();

        return issuesList;
    }

    /// <summary>
    /// The order is ascending SortOrder, then the newest AttachedToListAt first, then descending
    /// issue id as the final tie-break. For example, of two issues that both have SortOrder 1, the
    /// one attached later comes first; if those times also match, the higher id comes first.
    /// </summary>
    private static IQueryable<IssueRelatedData> SortIssues(IQueryable<IssueRelatedData> issues) =>
        issues.OrderBy(x => x.SortOrder)
        .ThenByDescending(x => x.AttachedToListAt)
        .ThenByDescending(x => x.Issue.Id);
}
