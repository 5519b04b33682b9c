/*
 * Lists collaborators whose CollaboratorId is among the given ids, leaving out the current user's
 * own entry, with no row cap.
 */
using System.Linq.Expressions;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsListByIdsQuery : CollaboratorsFilteredListQuery
{
    private readonly string[] _ids;

    public CollaboratorsListByIdsQuery(string currentUserId, string[] ids) : base(currentUserId)
    {
        this._ids = ids;
    }

    protected override Expression<Func<CollaboratorDto, bool>> Filter => (x) => x.UserId != this.CurrentUserId && this._ids.Contains(x.CollaboratorId);
}
