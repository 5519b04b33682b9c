/*
 * Creates the by-id specification for a user's collaborator popularity rank view: the user id
 * becomes both a predicate on the view's UserId and a ViewId derived from that same id.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Collaborators.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class CollaboratorPopularityRankViews
{
    public static class By
    {
        public static IViewByIdSpecification<CollaboratorPopularityRankView> ViewId(Id<User> userId)
        {
            return new CollaboratorPopularityRankByViewId(userId);
        }
    }

    private class CollaboratorPopularityRankByViewId : IViewByIdSpecification<CollaboratorPopularityRankView>
    {
        public CollaboratorPopularityRankByViewId(Id<User> userId)
        {
            _userId = userId;
            // Set once here, so the key used for direct lookup and the UserId predicate always
            // come from the same user id.
            ViewId = Common.ReadModel.ViewId.FromEntityId(userId);
        }

        public System.Linq.Expressions.Expression<Func<CollaboratorPopularityRankView, bool>> Expression => view =>
            view.UserId == _userId.Value;

        public ViewId ViewId { get; }

        private readonly Id<User> _userId;
    }
}
