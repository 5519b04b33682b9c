/*
 * Loads the issues assigned to the requested named lists for one user and returns them as ordered
 * items grouped by list name. The constructor adds NewThings when Today or MyIssues is requested.
 * ExecuteAsync builds the list-assignation query, reads reactions, mentions, the user's management
 * mode and watchers, then maps each issue. NewThingsBackwardCompatibility folds NewThings rows
 * into Today or MyIssues according to that mode. Each requested list other than NewThings is
 * present in the result even when it has no issues.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using static TaskManager.ReadModel.Issues.Queryable.Queryable;
using static TaskManager.ReadModel.IssueComments.Queryable.Queryable;
using static TaskManager.ReadModel.IssueWatchers.Queryable.Queryable;
using ListAssignationData = TaskManager.ReadModel.Issues.Queryable.Data.IssueListAssignation;
using IssueRelatedData = TaskManager.ReadModel.Issues.Queryable.Data.IssueRelatedData;

namespace TaskManager.ReadModel.Issues.Queries;

public class IssuesGroupedByListQuery : IAsyncQuery<IssuesByList<OrderedIssueListItem>>
{
    private readonly string _userId;
    private readonly string[] _listNames;

    /// <summary>
    /// Example: ["Today"] becomes ["Today", "NewThings"], while ["MyIssues", "NewThings"] stays at
    /// two names because Union drops duplicates. Contains here is case-sensitive.
    /// </summary>
    public IssuesGroupedByListQuery(string userId, string[] listNames)
    {
        _userId = userId;

        IEnumerable<string> listsToQuery = listNames;
        if (listsToQuery.Contains("Today") || listsToQuery.Contains("MyIssues"))
        {
            listsToQuery = listsToQuery.Union(["NewThings"]);
        }

        _listNames = listsToQuery.ToArray();
    }

    public async Task<IssuesByList<OrderedIssueListItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        IQueryable<ListAssignationData> issuesFromSelectedLists =
            IssuesFromSelectedLists(readContext.View<IssueDetailsView>(),
                readContext.View<IssueListsAssignationsView>(),
                _listNames);

        IQueryable<IssueRelatedData> issuesQuery = IssuesRelatedData(readContext, issuesFromSelectedLists);

        var issuesReactions = await IssuesCommentsReactions(
                issuesFromSelectedLists,
                readContext.View<CommentReactionsView>())
            .ToLookupByIssueIdAsync();

        var issuesMentions = await IssuesCommentsMentions(
                issuesFromSelectedLists,
                readContext.View<CommentMentionsView>())
            .ToLookupByIssueIdAsync();

        // Null when the user has no mode row, and it throws when the user has more than one. The
        // value goes into GetTargetListName for every issue row.
        string managementMode = await readContext.View<IssuesManagementModeView>()
            .Where(x => x.OwnerUserId == _userId)
            .Select(x => x.CurrentManagementMode)
            .SingleOrDefaultAsync();

        var watchers = await IssuesWatchers(
                issuesFromSelectedLists,
                readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        // Groups by the already mapped name, so in Advanced mode a NewThings row lands under
        // Today. Mapping the key again in ToDictionary changes nothing, because Today and MyIssues
        // map to themselves. The inner Select is lazy, so BuildIssueData runs each time the caller
        // enumerates a list, not here.
        Dictionary<string, IEnumerable<OrderedIssueListItem>> issues = (await issuesQuery.ToListAsync())
            .AsParallel()
            .GroupBy(x => NewThingsBackwardCompatibility.GetTargetListName(x.ListName, managementMode))
            .ToDictionary(
                x => NewThingsBackwardCompatibility.GetTargetListName(x.Key, managementMode),
                x => x.Select(issueData =>
                {
                    var issueModel = IssueDataMapper.BuildIssueData(_userId,
                        attachmentThumbnailsUrlGenerator,
                        issueData,
                        issuesReactions[issueData.Issue.Id],
                        issuesMentions[issueData.Issue.Id],
                        watchers[issueData.Issue.Id]);

                    return new OrderedIssueListItem(
                        issueModel,
                        issueData.SortOrder,
                        issueData.AttachedToListAt,
                        issueData.ReceivedAt);
                }));

        // _listNames includes any NewThings added by the constructor. It is skipped here because
        // its rows were folded into Today or MyIssues.
        foreach (var listName in _listNames)
        {
            // Case-insensitive, matching the check in GetTargetListName.
            if (string.Compare(NewThingsBackwardCompatibility.NewThingsListName, listName,
                    StringComparison.OrdinalIgnoreCase) != 0)
            {
                issues.TryAdd(
                    IssuesListsNames.GetListName(listName),
                    new List<OrderedIssueListItem>());
            }
        }

        return new IssuesByList<OrderedIssueListItem>(issues);
    }
}
