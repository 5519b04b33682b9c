/*
 * Wraps ViewRepository so that, for view types implementing IUserScopedView, every Add, Remove and
 * Update first stamps the view's OwnerUserId with the current profile's user id converted to
 * string. The interface check runs once per repository, in the constructor. For other view types
 * the calls pass straight to the base.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Views;

public class UserScopedViewRepository<T> : ViewRepository<T> where T : class, IView, new()
{
    private readonly Id<User> _userId;
    private readonly bool _isScoped;

    public UserScopedViewRepository(
        UserProfile userProfile,
        IMaterializedViewsContext contextBuilder,
        IViewRepositoryOptions options,
        ILoggerFactory loggerFactory) : base(contextBuilder, options, loggerFactory)
    {
        _userId = userProfile.UserId;
        _isScoped = typeof(IUserScopedView).IsAssignableFrom(typeof(T));
    }

    public override void Add(T view)
    {
        if (_isScoped)
        {
            ((IUserScopedView)view).OwnerUserId = (string)_userId;
        }

        base.Add(view);
    }

    public override void Remove(T view)
    {
        if (_isScoped)
        {
            ((IUserScopedView)view).OwnerUserId = (string)_userId;
        }

        base.Remove(view);
    }

    public override void Update(T view)
    {
        if (_isScoped)
        {
            ((IUserScopedView)view).OwnerUserId = (string)_userId;
        }

        base.Update(view);
    }
}
