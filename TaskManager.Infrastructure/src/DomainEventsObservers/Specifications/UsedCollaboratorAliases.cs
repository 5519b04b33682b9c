/*
 * Provides a keyed specification for a user's used-alias view, where the key is the user id
 * converted to a string and lower-cased.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal class UsedCollaboratorAliases
{
    public static class By
    {
        public static IViewByIdSpecification<UsedAliasView> ViewId(Id<User> userId)
            => new UsedCollaboratorAliasByViewId((string)userId);
    }

    private class UsedCollaboratorAliasByViewId : IViewByIdSpecification<UsedAliasView>
    {
        private readonly string _alias;

        public UsedCollaboratorAliasByViewId(string alias)
        {
            // Lower-casing comes before both ViewId and the predicate are built, so the key
            // ignores case: ids "AbC" and "abc" address the same view.
            _alias = alias.ToLower();
            ViewId = new ViewId(_alias);
        }

        public Expression<Func<UsedAliasView, bool>> Expression
            => view => view.Alias == _alias;

        public ViewId ViewId { get; }
    }
}
