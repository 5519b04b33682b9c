/*
 * Returns the current user's most recently used collaborators in two steps: it reads ranked user
 * ids from the popularity view, then loads their collaborator entries and puts them back into rank
 * order.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Collaborators;

public class MostPopularCollaboratorsQuery : IAsyncQuery<IReadOnlyList<CollaboratorData>>
{
    private readonly string _currentUserId;
    private readonly int _maxItemsCount;

    public MostPopularCollaboratorsQuery(string currentUserId, int maxItemsCount)
    {
        this._currentUserId = currentUserId;
        this._maxItemsCount = maxItemsCount;
    }

    public async Task<IReadOnlyList<CollaboratorData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Checked before any database call, so a count outside 1 to 100 throws InvalidObjectState
        // instead of running a query.
        Assert.ArgumentBetween<InvalidObjectState>(this._maxItemsCount, 1, 100, "MaxItemsCount outside allowed range.");

        // Newest LastUsageDate comes first; the current user is excluded here and so never reaches
        // the second query.
        var collaboratorsUsersIds = await
            context.View<CollaboratorPopularityRankView>()
                .Where(x => x.UserId != this._currentUserId)
                .OrderByDescending(x => x.LastUsageDate)
                .Take(this._maxItemsCount)
                .Select(x => x.UserId)
                .ToArrayAsync();

        var query = CollaboratorDto.Query(
                context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => collaborator.IsRemoved == false && collaboratorsUsersIds.Contains(collaborator.UserId)
                                                                   && collaborator.IsConverted == false);

        var collaborators = await query
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .ToListAsync();

        var result = new List<CollaboratorData>(collaborators.Count);

        // The second query sets no order, so the ranked ids drive the output. Ids whose entry is
        // removed, converted or missing are skipped, e.g. ranks A, B, C with B removed give A, C.
        foreach(var collaboratorsUserId in collaboratorsUsersIds)
        {
            var collaborator = collaborators.FirstOrDefault(x => x.UserId == collaboratorsUserId.ToString());
            if (collaborator != null)
            {
                result.Add(collaborator);
            }
        }

        return result;
    }
}
