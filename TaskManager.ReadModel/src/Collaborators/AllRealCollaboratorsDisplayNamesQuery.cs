/*
 * Lists the display names of every collaborator row that belongs to someone other than the given
 * user and is not a virtual user, read from the materialized collaborator view.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators;

using ReadModel;
using Views;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

public class AllRealCollaboratorsDisplayNamesQuery : IAsyncQuery<IReadOnlyList<string>>
{
    private readonly string _currentUserId;

    public AllRealCollaboratorsDisplayNamesQuery(string currentUserId)
    {
        _currentUserId = currentUserId;
    }

    public async Task<IReadOnlyList<string>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // No ordering or de-duplication is applied, so equal names repeat.
        return await context.View<CollaboratorViewItem>()
            .Where(x => x.UserId != _currentUserId && !x.IsVirtualUser)
            .Select(x => x.DisplayName)
            .ToListAsync();
    }
}
