/*
 * Looks up one collaborator by display name, ignoring case, in the materialized read views, and
 * returns it mapped to CollaboratorData, or the default when nothing matches.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.ReadModel.Collaborators;

using ReadModel;
using Common;
using Users.Views;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;

public class CollaboratorByDisplayNameQuery : IAsyncQuery<CollaboratorData>
{
    private readonly string _displayName;

    public CollaboratorByDisplayNameQuery(string displayName)
    {
        // Lower-cased once here and compared against a lower-cased column, making the match
        // case-insensitive; a null name throws here.
        _displayName = displayName.ToLower();
    }

    public async Task<CollaboratorData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Removed collaborators are skipped and an empty name matches nothing; with no ordering,
        // duplicate display names return whichever match the store yields first.
        return await CollaboratorDto.Query(context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => !collaborator.IsRemoved && !string.IsNullOrEmpty(_displayName) &&
                                   collaborator.DisplayName.ToLower() == _displayName)
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .FirstOrDefaultAsync();
    }
}
