/*
 * Lists up to maxItemsCount collaborators other than the current user, skipping the excluded user
 * ids and any removed or converted entries.
 */
using System.Linq.Expressions;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsListExceptUserIdsQuery : CollaboratorsFilteredListQuery
{
    private readonly bool _isCurrentUserVerified;
    private readonly string[] _exceptIds;

    public CollaboratorsListExceptUserIdsQuery(string currentUserId, bool isCurrentUserVerified, string[] exceptIds, int maxItemsCount) : base(currentUserId, maxItemsCount)
    {
        this._exceptIds = exceptIds;
        this._isCurrentUserVerified = isCurrentUserVerified;
    }

    /// <summary>
    /// An unverified current user gets only virtual users; a verified one gets virtual and real
    /// users alike.
    /// </summary>
    protected override Expression<Func<CollaboratorDto, bool>> Filter =>
        (x) => x.UserId != this.CurrentUserId
               && this._exceptIds.Contains(x.UserId) == false
               && (this._isCurrentUserVerified || x.IsVirtualUser)
               && x.IsRemoved == false
               && x.IsConverted == false;
}
