/*
 * Loads CollaboratorData for every collaborator row whose user id is in the given array, through
 * the shared alias join.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.ReadModel.Collaborators;

using ReadModel;
using Common;
using Users.Views;
using Collaborators.Views;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class CollaboratorsDataByUserIdsQuery : IAsyncQuery<IReadOnlyList<CollaboratorData>>
{
    private readonly string[] _ids;

    public CollaboratorsDataByUserIdsQuery(string[] ids)
    {
        _ids = ids;
    }

    public async Task<IReadOnlyList<CollaboratorData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Ids with no row are simply absent; repeated ids add nothing, users with several aliases
        // appear once per alias, and result order is unrelated to the array.
        return await CollaboratorDto.Query(context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(x => _ids.Contains(x.UserId))
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .ToListAsync();
    }
}
