/*
 * Finds the collaborators the current user has used most recently as requesters, up to the given
 * limit. Ranked user ids come from the popularity view first. They are matched against active
 * collaborators joined with user aliases, and the matches are put back in rank order.
 */
using Microsoft.EntityFrameworkCore;

using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Collaborators;

public class MostPopularRequestersQuery : IAsyncQuery<IReadOnlyCollection<CollaboratorData>>
{
    private readonly string _currentUserId;
    private readonly int _maxItemsCount;

    public MostPopularRequestersQuery(string currentUserId, int maxItemsCount)
    {
        _currentUserId = currentUserId;
        _maxItemsCount = maxItemsCount;
    }

    public async Task<IReadOnlyCollection<CollaboratorData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Skips the current user and keeps the entries with the newest LastUsageDate, so the array
        // is already in rank order; this runs synchronously.
        string[] collaboratorsUsersIds = context
            .View<RequesterPopularityRankView>()
            .Where(x => x.UserId != _currentUserId)
            .OrderByDescending(x => x.LastUsageDate)
            .Take(_maxItemsCount)
            .Select(x => x.UserId)
            .ToArray();

        // Removed, converted and virtual collaborators drop out here, so fewer rows than ranked
        // ids may come back, in no set order.
        var result = await CollaboratorDto
            .Query(context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(collaborator => collaborator.IsRemoved == false && collaboratorsUsersIds.Contains(collaborator.UserId) &&
                                   collaborator.IsConverted == false && collaborator.IsVirtualUser == false)
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .ToListAsync();

        var collaborators = new List<CollaboratorData>(result.Count);

        // Walks the ranked ids to restore order. For example, ranked ids [b, a, c] with b filtered
        // out give [a, c].
        foreach (var collaboratorsUserId in collaboratorsUsersIds)
        {
            var collaborator = result.FirstOrDefault(x => x.UserId == collaboratorsUserId);
            if (collaborator is null)
            {
                continue;
            }

            collaborators.Add(collaborator);
        }

        return collaborators;
    }
}
