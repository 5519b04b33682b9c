/*
 * Loads issue ordering for a set of list names: matching IssueOrderListItemView rows are fetched
 * in one asynchronous database query, then grouped in memory into a dictionary keyed by list name.
 */
namespace TaskManager.ReadModel.Issues;

using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using Views;


public class IssuesOrderByListQuery : IAsyncQuery<IReadOnlyDictionary<string, IReadOnlyCollection<IssueOrder>>>
{
    private readonly string[] _listsNames;

    public IssuesOrderByListQuery(string[] listName)
    {
        _listsNames = listName;
    }

    public async Task<IReadOnlyDictionary<string, IReadOnlyCollection<IssueOrder>>> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
    
        // Only IssueId, SortOrder and ListName are fetched, with no OrderBy, so each list's
        // entries keep the order the database returns rather than SortOrder.
        var asyncResult = await readContext.View<IssueOrderListItemView>().Where(x => this._listsNames.Contains(x.ListName))
        .Select(issueOrder => new
        {
            Id = issueOrder.IssueId,
            issueOrder.SortOrder,
            issueOrder.ListName,
        }).ToListAsync();


        // A requested list with no rows gets no key: for names ["a","b"] with rows only in "a",
        // the dictionary holds just "a".
        return asyncResult.GroupBy(x => x.ListName).ToDictionary(x => x.Key,
            x => (IReadOnlyCollection<IssueOrder>)x.Select(y => new IssueOrder()
                {
                    Id = y.Id,
                    SortOrder = y.SortOrder
                })
                .ToList());
    }
}
