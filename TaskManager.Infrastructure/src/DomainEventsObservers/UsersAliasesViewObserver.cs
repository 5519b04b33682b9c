/*
 * Maintains UsersAliasesView with one row per user, keyed by the user id. Setting an alias
 * initializes the row with the alias, user id and view id. A user removal event and the revert of
 * a user creation both remove that row through the same UserAliasByViewId key.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events;
using TaskManager.Domain.Users.Events.UserCreated;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class UsersAliasesViewObserver(MaterializedViewProjectionWriter<UsersAliasesView> writer,
            UserProfile userProfile)
        : UserDomainEventsObserver<UsersAliasesViewObserver>(userProfile)
    {
        public void When(UserAliasSetV1 @event)
        {
            writer
                .Initialize(
                    new UserAliasByViewId(@event.Id),
                    (view, e) =>
                    {
                        // The null-forgiving operator asserts that the alias's ToString result is
                        // non-null.
                        view.Alias = e.Alias.ToString()!;
                        view.UserId = e.Id.Value;
                        // ViewId is stored on the row as well because the specification's
                        // Expression matches on view.ViewId.
                        view.ViewId = e.Id.Value;
                    }, @event);
        }

        public void When(UserRemovedV1 userRemoved)
        {
            writer.Remove(new UserAliasByViewId(userRemoved.Id), userRemoved);
        }

        /// <summary>
        /// Reverting creation deletes the alias row the same way user removal does.
        /// </summary>
        public void Revert(UserCreatedV2 userCreated)
        {
            writer.Remove(new UserAliasByViewId(userCreated.Id), userCreated);
        }

        private class UserAliasByViewId : IViewByIdSpecification<UsersAliasesView>
        {
            public UserAliasByViewId(Id<User> userId)
            {
                ViewId = new ViewId(userId.Value);
            }

            /// <summary>
            /// Compares against ViewId.Value, which is the user id string built in the constructor.
            /// </summary>
            public Expression<Func<UsersAliasesView, bool>> Expression => view => view.ViewId == ViewId.Value;

            public ViewId ViewId { get; }
        }
    }
}
