/*
 * Reports whether an alias is free for a collaborator. It is free unless a used-alias row
 * belonging to a different collaborator already holds the same lowercased value, so a
 * collaborator's own alias counts as available.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.ReadModel.Users;

public class CheckAliasAvailableQuery : IAsyncQuery<bool>
{
    private readonly string _collaboratorUserId;
    private readonly string _alias;

    public CheckAliasAvailableQuery(string collaboratorUserId, string alias)
    {
        _collaboratorUserId = collaboratorUserId;
        // The stored Alias is compared with plain equality, so only stored values that are already
        // lowercase can match this input.
        _alias = alias.ToLower();
    }

    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var aliasExists = await context.View<UsedAliasView>()
            .AnyAsync(x => x.CollaboratorUserId != _collaboratorUserId && x.Alias == _alias);
        return !aliasExists;
    }
}
