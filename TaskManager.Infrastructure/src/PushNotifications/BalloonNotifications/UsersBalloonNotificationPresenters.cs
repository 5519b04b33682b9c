/*
 * Hands out one balloon presenter per user for the whole process. The factory itself is a lazily
 * created singleton. Each per-user presenter is a thin wrapper that resolves the real presenter
 * from its own child lifetime scope, set up with background and user-scope services for that
 * profile. Presenters sit in a static dictionary keyed by user id, so later requests for the same
 * user reuse the first presenter and the profile it was built with.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public class UsersBalloonNotificationPresenters : ICreateBalloonNotificationPresenter
{
    private static readonly object SyncRoot = new object();
    private static readonly ConcurrentDictionary<Id<User>, IBalloonNotificationPresenter> Presenters = new();
    private static ICreateBalloonNotificationPresenter Instance = null;

    private readonly ILifetimeScope _parentScope;
    
    
    
    
    private sealed class UserBalloonNotificationPresenter : IBalloonNotificationPresenter
    {
        private readonly IBalloonNotificationPresenter _innerPresenter;
        
        public UserBalloonNotificationPresenter(ILifetimeScope parentScope, UserProfile userProfile)
        {
            // The child scope registers the user-specific services, so the resolved presenter
            // works against this profile.
            var scope = parentScope.BeginLifetimeScope(builder =>
                                                       {
                                                           builder.SetupBackgroundServiceServices();
                                                           builder.SetupUserScopeServices(userProfile);
                                                       });
            _innerPresenter = scope.Resolve<IBalloonNotificationPresenter>();
        }



        public void Refresh(CancellationToken cancellationToken) => _innerPresenter.Refresh(cancellationToken);

        public void DismissNotificationByNotificationId(long notificationId) => _innerPresenter.DismissNotificationByNotificationId(notificationId);

        public void DismissNotificationByDataId(BalloonType notificationType, string notificationDataId) => _innerPresenter.DismissNotificationByDataId(notificationType, notificationDataId);
    }

    
    
    
    
    

    
    private UsersBalloonNotificationPresenters(ILifetimeScope parentScope)
    {
        _parentScope = parentScope;
    }

    
    
    
    
    /// <summary>
    /// Double-checked singleton: only the first call's parentScope is used, and later calls return
    /// the existing instance and ignore their argument.
    /// </summary>
    public static ICreateBalloonNotificationPresenter Create(ILifetimeScope parentScope)
    {
        if (Instance == null)
        {
            lock (SyncRoot)
            {
                if (Instance == null)
                {
                    Instance = new UsersBalloonNotificationPresenters(parentScope);
                }
            }
        }

        return Instance;
    }
    
    
    /// <summary>
    /// A lock-free read comes first, then a locked recheck, so two threads asking for the same new
    /// user build only one presenter and one scope.
    /// </summary>
    public IBalloonNotificationPresenter Create(UserProfile profile)
    {
        var userId = profile.UserId;

        // first - make a quick read check - to minimize waiting 
        //
        if (Presenters.TryGetValue(userId, out var userPresenter))
            return userPresenter;


        // make sure only one thread is creating the presenter instance - and in the same time allow for multiple concurrent users
        //
        lock (SyncRoot)
        {
            if (Presenters.TryGetValue(userId, out userPresenter))
                return userPresenter;


            // ReSharper disable once RedundantAssignment
            userPresenter = new UserBalloonNotificationPresenter(_parentScope, profile);
            // Runs inside the lock after the recheck, and this is the only place that adds
            // entries, so the key is absent and TryAdd succeeds.
            Presenters.TryAdd(profile.UserId, userPresenter);
        }
        
        return userPresenter;

    }
}
