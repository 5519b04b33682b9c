/*
 * Loads the current user's own collaborator entry, joined with user aliases and mapped to
 * CollaboratorData.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Collaborators;

public class CurrentCollaboratorQuery : IAsyncQuery<CollaboratorData>
{
    private readonly string _currentUserId;

    public CurrentCollaboratorQuery(string currentUserId)
    {
        this._currentUserId = currentUserId;
    }

    public async Task<CollaboratorData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var query = CollaboratorDto.Query(
            context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => collaborator.UserId == this._currentUserId);

        // If several entries share the user id, the first one the database returns is used; if
        // none match, the result is null.
        return await query
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .FirstOrDefaultAsync();
    }
}
