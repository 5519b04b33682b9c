/*
 * Finds the collaborator row for a given user id through the shared alias join and maps the first
 * match to CollaboratorData, or yields null if the user has none.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Collaborators;

using ReadModel;
using Common;
using Users.Views;
using Collaborators.Views;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;

public class CollaboratorByUserIdQuery : IAsyncQuery<CollaboratorData>
{
    private readonly string _userId;

    public CollaboratorByUserIdQuery(string userId)
    {
        _userId = userId;
    }

    public async Task<CollaboratorData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Without ordering, several collaborator or alias rows for one user leave the chosen one
        // unspecified.
        return await CollaboratorDto.Query(context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => collaborator.UserId == _userId)
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .FirstOrDefaultAsync();
    }
}
