/*
 * Builds sort-order rows for the given issues on one or more named lists. The issue details view
 * and IDs go through Queryable.SelectedIssues, and that result, the list assignations view and the
 * list names go through Queryable.IssuesFromSelectedLists. Those rows are then left-joined to the
 * per-list order view on the pair of issue ID and list name. An issue on two named lists therefore
 * gives a row per list, each with its own sort order and AttachedAt.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class EnsureIssuesOnListQuery : IAsyncQuery<IReadOnlyCollection<IssueSortOrderData>>
{
    private readonly string[] _listNames;
    private readonly string[] _issuesIds;

    public EnsureIssuesOnListQuery(string listName, string[] issuesIds)
    {
        // Wraps the single name in a one-element array, so ExecuteAsync treats both constructors
        // the same way.
        _listNames = [listName];
        _issuesIds = issuesIds;
    }

    public EnsureIssuesOnListQuery(string[] listNames, string[] issuesIds)
    {
        _listNames = listNames;
        _issuesIds = issuesIds;
    }

    public async Task<IReadOnlyCollection<IssueSortOrderData>> ExecuteAsync(
        IMaterializedViewsReadContext readContext
    )
    {
        var issuesData = Queryable.Queryable.SelectedIssues(
            readContext.View<IssueDetailsView>(),
            _issuesIds
        );

        // Its rows supply the IssueId, ListName and AttachedAt used as join keys and copied into
        // each result.
        var issueListAssignations = Queryable.Queryable.IssuesFromSelectedLists(
            issuesData,
            readContext.View<IssueListsAssignationsView>(),
            _listNames
        );

        // Because of LEFT JOIN, if no ListName matches, foundOrder will be null, sortOrder will be 0 -> this issue in this list is sorted randomly.
        return await issueListAssignations.GroupJoin(
                readContext.View<IssueOrderListItemView>(),
                i => new { i.IssueId, i.ListName },
                io => new { io.IssueId, io.ListName },
                (i, issueOrders) => new { i, issueOrders }
            )
            .SelectMany(
                x => x.issueOrders.DefaultIfEmpty(),
                (x, io) => new IssueSortOrderData
                {
                    IssueId = x.i.IssueId,
                    SortOrder = io != null ? io.SortOrder : 0,
                    AttachedAt = x.i != null ? x.i.AttachedAt : default(DateTime?),
                }
            )
            .ToListAsync();
    }
}
