/*
 * Base class for interval jobs that run only for the current user. On each tick it gets the
 * current profile and opens a user lifetime scope on a background-service scope. It then starts a
 * logging scope with the user and instance ids and calls the subclass's ExecuteScopedJob.
 * Subclasses give the interval and the job. When there is no current profile, the tick ends after
 * a debug entry.
 */
using Autofac;
using TaskManager.Application;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Hosting;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api;

public abstract class CurrentUserScopedJobHostedService : IntervalJobHostedService
{
    private readonly IUserProfilesService _userProfiles;
    /// <summary>
    /// This field is protected so subclasses can resolve from or open scopes on the root scope
    /// themselves.
    /// </summary>
    protected readonly ILifetimeScope _scope;

    public CurrentUserScopedJobHostedService(
        ILogger logger,
        IUserProfilesService userProfiles,
        ILifetimeScope scope,
        TimeSpan repeatsEvery
    ) : base(logger, repeatsEvery)
    {
        _userProfiles = userProfiles;
        _scope = scope;
    }

    protected override void ExecuteJob(CancellationToken token)
    {
        if (token.IsCancellationRequested) return;

        Logger.LogTrace("Executing hosted service action");

        var userProfile = _userProfiles.GetCurrentUserProfile();
        if (userProfile == null)
        {
            Logger.LogDebug("Current user profile not found");
            return;
        }

        Logger.LogTrace("Beginning user profile scope");

        var userScope = _scope.BeginBackgroundServiceScope().BeginUserLifetimeScope(userProfile);

        // The logger comes from the user scope's factory and is named after the runtime subclass.
        // The inner using is disposed first, so the logging scope closes before the lifetime
        // scope.
        using (userScope)
        using (userScope.Resolve<ILoggerFactory>().CreateLogger(GetType().Name).BeginUserScope(userProfile.UserId, userProfile.InstanceId))
        {
            ExecuteScopedJob(userScope, userProfile, token);
        }
    }

    protected abstract void ExecuteScopedJob(
        ILifetimeScope userScope,
        UserProfile userProfile,
        CancellationToken cancellationToken
    );
}
