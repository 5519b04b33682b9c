/*
 * Supplies the filter for a list of real users that excludes the current user, the given exception
 * ids, and collaborators that are removed, converted or virtual.
 */
using System.Linq.Expressions;

namespace TaskManager.ReadModel.Collaborators;

public class RealUsersListExceptUserIdsQuery : CollaboratorsFilteredListQuery
{
    private readonly string[] _exceptIds;

    public RealUsersListExceptUserIdsQuery(string currentUserId, string[] exceptIds, int maxItemsCount) : base(currentUserId, maxItemsCount)
    {
        _exceptIds = exceptIds;
    }

    protected override Expression<Func<CollaboratorDto, bool>> Filter =>
        x => x.UserId != CurrentUserId && _exceptIds.Contains(x.UserId) == false && x.IsRemoved == false && x.IsConverted == false && x.IsVirtualUser == false;
}
