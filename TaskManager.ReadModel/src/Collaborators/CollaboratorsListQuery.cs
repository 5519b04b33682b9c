/*
 * Searches collaborators other than the current user by case-insensitive substring of display
 * name, email address or alias, and returns at most maxItemsCount mapped results.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsListQuery : IAsyncQuery<IReadOnlyList<CollaboratorData>>
{
    private readonly string _query;
    private readonly string _currentUserId;
    private readonly int _maxItemsCount;

    public CollaboratorsListQuery(string query, string currentUserId, int maxItemsCount)
    {
        // Normalised once here so the filter compares against trimmed lower-case text; null
        // becomes an empty string, so _query is never null afterwards.
        this._query = (query ?? "").Trim().ToLower();
        this._currentUserId = currentUserId;
        this._maxItemsCount = maxItemsCount;
    }

    public async Task<IReadOnlyList<CollaboratorData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Only virtual users that were converted are left out; removed entries are not filtered
        // here. Null name, email or alias fields count as empty text, e.g. the query " Ann "
        // matches the display name "ANNA".
        var query = CollaboratorDto.Query(
            context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(
                collaborator => collaborator.UserId != this._currentUserId
                                && (collaborator.IsVirtualUser == false || collaborator.IsConverted == false)
                                && (this._query == null
                                    || (collaborator.DisplayName ?? "").ToLower().Contains(this._query)
                                    || (collaborator.EmailAddress ?? "").ToLower().Contains(this._query)
                                    || (collaborator.Alias ?? "").ToLower().Contains(this._query)));

        return await query
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .Take(this._maxItemsCount)
            .ToListAsync();
    }
}
