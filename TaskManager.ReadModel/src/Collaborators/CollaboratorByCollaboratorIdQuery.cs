/*
 * Loads one collaborator by collaborator id through the shared alias join, mapping the first
 * matching row to CollaboratorData or yielding null when none match.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators;

using ReadModel;
using Common;
using Users.Views;
using Collaborators.Views;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;

public class CollaboratorByCollaboratorIdQuery : IAsyncQuery<CollaboratorData>
{
    private readonly string _collaboratorId;

    public CollaboratorByCollaboratorIdQuery(string collaboratorId)
    {
        _collaboratorId = collaboratorId;
    }

    public Task<CollaboratorData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // A user with several alias rows yields several rows here; with no ordering, whichever row
        // comes first decides Alias.
        return CollaboratorDto.Query(context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => collaborator.CollaboratorId == _collaboratorId)
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .FirstOrDefaultAsync();
    }
}
