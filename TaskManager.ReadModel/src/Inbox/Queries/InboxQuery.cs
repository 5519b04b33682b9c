/*
 * Loads every notification of the read model into memory, keeps the newest one per inbox item id,
 * and then gathers the data of those items' issues. The comment reactions, comment mentions,
 * watchers and related issue data each come from a separate awaited query. All four queries are
 * built on one shared issue assignation queryable. Each item is then handed to InboxItemMapper
 * together with the rows for its issue id.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Inbox.Mappers;
using TaskManager.ReadModel.Inbox.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.WorkgroupContexts.Calculators;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The inbox of the user whose read model is queried: one item per inbox item id, carrying its
/// newest notification and the issue's data as seen by the given user, newest first.
/// </summary>
public class InboxQuery : IAsyncQuery<IReadOnlyCollection<InboxItem>>
{
    /// <summary>
    /// Handed to the mapper only; the notifications themselves are not filtered by this id.
    /// </summary>
    private readonly string _userId;

    public InboxQuery(string userId)
    {
        _userId = userId;
    }

    public async Task<IReadOnlyCollection<InboxItem>> ExecuteAsync(IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        // Notifications that open no inbox item carry an empty item id.
        var notifications = await readContext.View<InboxItemVNextView>()
            .Where(x => x.IssueId != null && x.InboxItemId != null && x.InboxItemId != "")
            .ToListAsync();

        // Groups in memory and keeps each group's latest CreatedAt. For example, notifications at
        // 10:00, 10:05 and 10:02 under one id leave the 10:05 one. The ordering is stable, so on
        // equal times the first loaded row wins.
        var items = notifications
            .GroupBy(x => x.InboxItemId)
            .Select(x => x.OrderByDescending(y => y.CreatedAt).First())
            .ToList();

        // Several items can share an issue, so the ids are made distinct before they go into the
        // Contains filter.
        var issuesIds = items.Select(x => x.IssueId).Distinct().ToArray();
        // Not run here; this queryable is shared by the four queries below. Every selected issue
        // gets the null context name as its list name. Ids with no details row produce no
        // assignation.
        var issueListAssignationQuery = readContext.View<IssueDetailsView>()
            .Where(x => issuesIds.Contains(x.Id))
            .Select(x => new IssueListAssignation
            {
                IssueId = x.Id,
                ListName = WorkgroupContextCalculator.NullContextName
            });

        // The three lookups are keyed by issue id and read per item in the final projection.
        var commentReactionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsReactions(issueListAssignationQuery, readContext.View<CommentReactionsView>()).ToLookupByIssueIdAsync();
        var commentMentionsByIssues = await IssueComments.Queryable.Queryable
            .IssuesCommentsMentions(issueListAssignationQuery, readContext.View<CommentMentionsView>()).ToLookupByIssueIdAsync();
        var watchersByIssues = await IssueWatchers.Queryable.Queryable
            .IssuesWatchers(issueListAssignationQuery, readContext.View<IssueWatchersView>()).ToLookupByIssueIdAsync();

        // Issue ids must be unique among the related rows, or ToDictionary throws. Only issues
        // found here keep their inbox items.
        var issuesRelatedData = (await Issues.Queryable.Queryable.IssuesRelatedData(readContext, issueListAssignationQuery).ToListAsync())
            .ToDictionary(x => x.Issue!.Id);

        // An item whose issue has no details row is left out, since the mapper needs the issue.
        return items
            .Where(x => issuesRelatedData.ContainsKey(x.IssueId))
            .OrderByDescending(x => x.CreatedAt)
            .Select(x => InboxItemMapper.BuildIssueData(
                _userId,
                attachmentThumbnailsUrlGenerator,
                new InboxItemWithIssueData
                {
                    InboxItemId = x.InboxItemId,
                    Category = x.Category,
                    Subcategory = x.Subcategory,
                    CreatedAt = x.CreatedAt,
                    Data = x.Data ?? new Dictionary<string, object>(),
                    IssuesRelatedData = [issuesRelatedData[x.IssueId]]
                },
                commentReactionsByIssues[x.IssueId],
                commentMentionsByIssues[x.IssueId],
                watchersByIssues[x.IssueId]))
            .ToList();
    }
}
