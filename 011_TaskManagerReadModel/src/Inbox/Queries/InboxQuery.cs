using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Inbox.Mappers;
using TaskManager.ReadModel.Inbox.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The user's inbox items, each with the data of its issue; items whose issue has no details view
/// are left out.
/// </summary>
public class InboxQuery(string userId) : IAsyncQuery<IReadOnlyCollection<InboxItem>>
{
    public async Task<IReadOnlyCollection<InboxItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        var inboxItems = await readContext.View<InboxItemVNextView>().ToListAsync();

        var issueIds = inboxItems.Select(x => x.IssueId).Distinct().ToArray();
        var selectedIssues = readContext.View<IssueDetailsView>().Where(x => issueIds.Contains(x.Id));
        var query = Issues.Queryable.Queryable.IssuesWithDefaultListsAssignationsIfEmpty(
            selectedIssues, readContext.View<IssueListsAssignationsView>());

        var issuesData = (await Issues.Queryable.Queryable.IssuesRelatedData(readContext, query).ToListAsync())
            .GroupBy(x => x.Issue.Id)
            .ToDictionary(x => x.Key, x => x.ToList());

        var commentReactionsByIssues = await IssueComments.Queryable.Queryable.IssuesCommentsReactions(
                query, readContext.View<CommentReactionsView>())
            .ToLookupByIssueIdAsync();
        var commentMentionsByIssues = await IssueComments.Queryable.Queryable.IssuesCommentsMentions(
                query, readContext.View<CommentMentionsView>())
            .ToLookupByIssueIdAsync();
        var watchersByIssues = await IssueWatchers.Queryable.Queryable.IssuesWatchers(
                query, readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        return inboxItems
            .Where(x => x.IssueId != null && issuesData.ContainsKey(x.IssueId))
            .Select(x => InboxItemMapper.BuildIssueData(
                userId,
                attachmentThumbnailsUrlGenerator,
                new InboxItemWithIssueData
                {
                    InboxItemId = x.InboxItemId,
                    Category = x.Category,
                    Subcategory = x.Subcategory,
                    CreatedAt = x.CreatedAt,
                    Data = x.Data,
                    IssuesRelatedData = issuesData[x.IssueId],
                },
                commentReactionsByIssues[x.IssueId],
                commentMentionsByIssues[x.IssueId],
                watchersByIssues[x.IssueId]))
            .ToList();
    }
}
