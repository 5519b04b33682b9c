/*
 * Lists collaborators whose UserId is among the given user ids, leaving out the current user's own
 * entry, with no row cap.
 */
using System.Linq.Expressions;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsListByUserIdsQuery : CollaboratorsFilteredListQuery
{
    private readonly string[] _ids;

    public CollaboratorsListByUserIdsQuery(string currentUserId, string[] userIds) : base(currentUserId)
    {
        this._ids = userIds;
    }

    protected override Expression<Func<CollaboratorDto, bool>> Filter => (x) => x.UserId != this.CurrentUserId && this._ids.Contains(x.UserId);
}
