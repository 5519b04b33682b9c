/*
 * Prepares the local profile for a user right after sign-in, letting only one initialization per
 * user id run at a time in the process through a shared map of async locks. Inside the lock it
 * impersonates the auth data to obtain tokens and loads or creates the profile. It then either
 * runs the own-user initialization command in a dedicated lifetime scope or, for an existing user,
 * queues a default management mode and syncs the email. Finally it stores credentials, records the
 * device, invalidates cached authentication state, makes the profile current and notifies login
 * observers.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using TaskManager.Application;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Client.Api.Profiles;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;
using TaskManager.Infrastructure.Users;
using TaskManager.ReadModel;
using TaskManager.ReadModel.IssuesManagementModes;
using ManagementMode = TaskManager.Domain.IssuesManagementModes.ManagementMode;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Effects;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Client.Api.Accounts;

public class UserProfileInitializer: IInitializeUserProfile
{
    /// <summary>
    /// Static, so every instance in the process shares it. An entry exists only while an
    /// initialization for that user id is waiting or running, because each run removes its entry in
    /// the finally block.
    /// </summary>
    private static readonly ConcurrentDictionary<string, AsyncLock> LocksForUsersAwaitingInitialization =
        new ConcurrentDictionary<string, AsyncLock>();
    /// <summary>
    /// One shared source instance tags every command this class enqueues.
    /// </summary>
    private static readonly ICommandSource CommandsSource = new UserInitializationCommandSource();
    
    private readonly IUserProfilesService _profilesService;
    private readonly IImpersonateAuthData _authDataImpersonator;
    private readonly IObserveUsersLogin _usersLoginMonitor;
    private readonly IInvalidateUserAuthenticationOnCesState _userAuthenticationOnCesState;
    private readonly ILifetimeScope _parentScope;
    private readonly ILogger _log;

    public UserProfileInitializer(
        IUserProfilesService profilesService, 
        IImpersonateAuthData authDataImpersonator, 
        ILoggerFactory loggerFactory, 
        IInvalidateUserAuthenticationOnCesState userAuthenticationOnCesState, 
        ILifetimeScope parentScope, 
        IObserveUsersLogin usersLoginMonitor)
    {
        _profilesService = profilesService;
        _authDataImpersonator = authDataImpersonator;
        _userAuthenticationOnCesState = userAuthenticationOnCesState;
        _parentScope = parentScope;
        _usersLoginMonitor = usersLoginMonitor;
        _log = loggerFactory.CreateLogger("UserProfileInitializer");
    }

    public async Task<UserProfile> InitializeUserProfile(AuthData authData, DeviceId deviceId, string knownLanguage, string timezone)
    {
        // Returns null without taking a lock or touching any profile.
        if (authData?.UserId == null)
        {
            _log.LogWarning("UserId not found in auth data, returning");
            return null;
        }

        _log.LogTrace("Trying to get lock for user {UserId}", authData.UserId);
        AsyncLock userLock;
        IDisposable lockHandle;
        // Retry example: caller A holds lock L1 and B waits on L1. A removes L1 from the map and
        // then releases it. B acquires L1, finds the map empty or holding a newer L2, releases L1
        // and loops to wait on the current lock.
        while (true)
        {
            userLock = LocksForUsersAwaitingInitialization.GetOrAdd(authData.UserId, _ => new AsyncLock());
            _log.LogTrace("Got lock for user {UserId}, trying to acquire", authData.UserId);
            lockHandle = await userLock.LockAsync();
            // A lock removed from the map while waiting no longer guards the user; retry with the current one.
            if (LocksForUsersAwaitingInitialization.TryGetValue(authData.UserId, out var currentLock) && currentLock == userLock)
            {
                break;
            }
            lockHandle.Dispose();
        }
        
        // The lock is held across the whole initialization, including its awaits, and released
        // only after the finally below has removed the map entry.
        using (lockHandle)
        {
            _log.LogTrace("Lock for user {UserId} acquired, trying to initialize", authData.UserId);

            try
            {
                var result = await Initialize(authData, deviceId, knownLanguage, timezone);
                _log.LogTrace("User initialization finished for user {UserId}", authData.UserId);

                return result;
            }
            finally
            {
                // Removing the entry before the using block releases the lock ensures that waiters
                // woken on this lock see it gone and retry. The entry is removed on failure too,
                // so the next attempt starts with a fresh lock.
                LocksForUsersAwaitingInitialization.TryRemove(authData.UserId, out _);
                _log.LogTrace("Lock for user {User} removed", authData.UserId);
            }
        }
    }

    private async Task<UserProfile> Initialize(AuthData authData, DeviceId deviceId, string knownLanguage, string timezone)
    {
        // Impersonation runs first; its tokens, not the ones in authData, are what SetCredentials
        // stores later.
        var authDataImpersonation = await _authDataImpersonator.Impersonate(authData);
            
        // A missing profile is created with only the user id, email and current UTC time; the
        // other fields stay null.
        var userProfile = await _profilesService.GetByUserIdAsync(Id<User>.Parse(authData.UserId));
        if (userProfile == null)
        {
            _log.LogDebug("User profile for user {UserId} not found, creating", authData.UserId);
            userProfile = _profilesService.Create(
                (Id<User>)authData.UserId,
                authData.UserEmail,
                null,
                null,
                null,
                ApplicationTime.UtcNow);
        }
        
        // The profile is marked initialized only after the own-user command succeeds. If that
        // command throws, the profile stays unmarked and the exception propagates to the caller.
        if (!authData.UserCreated)
        {
            _log.LogDebug("User {UserId} was not created, initializing user", authData.UserId);
            await InitializeOwnUser(authData, knownLanguage, userProfile, timezone);
            _log.LogDebug("User initialized, setting user {UserId} profile as initialized", authData.UserId);

            _profilesService.MarkAsInitialized(userProfile);
            _log.LogDebug("User profile for {UserId} marked as initialized", authData.UserId);
        }
        else //user profile already exists
        {
            _log.LogDebug("User profile for user {UserId} already found, executing additional initialization code", authData.UserId);
            // This path queues the Simple management mode on every call where UserCreated is true.
            await SetInitialManagementMode(userProfile);

            if (userProfile.DisplayName != authData.UserEmail) //display name is equal to the email of account owner
            {
                _log.LogDebug("User email for user {UserId} changed, updating profile", authData.UserId);
                await _profilesService.SetEmail(userProfile, authData.UserEmail);
            }
        }

        // The flag is only set when a password exists; this method never clears it.
        if (authData.HasPasswordSet)
        {
            _profilesService.SetHasPassword(userProfile);
        }
        _profilesService.SetCredentials(userProfile, authDataImpersonation.AccessToken, authDataImpersonation.RefreshToken, authDataImpersonation.TokenType, authDataImpersonation.ExpiresAt);
        // After credentials are stored, the device is marked as logged on and the user's cached
        // authentication state is invalidated; only then does the profile become current and
        // observers get notified.
        await _profilesService.MarkLoggedOnDeviceAsync(userProfile.UserId, deviceId);
        _userAuthenticationOnCesState.Invalidate(userProfile.UserId.Value);
            
        _profilesService.SetAsCurrent(userProfile);
        _usersLoginMonitor.Notify(userProfile);
        return userProfile;
    }

    /// <summary>
    /// Runs the InitializeOwnUser command immediately inside a child scope built with user-scoped
    /// and background-service registrations.
    /// </summary>
    private async Task InitializeOwnUser(AuthData authData, string knownLanguage, UserProfile userProfile, string timezone)
    {
        //we have to do this here because UserCommandsQueue is initialized only in ping source, therefore
        //it is not initialized yet (we are creating a new one)
        using (var scope = _parentScope.BeginLifetimeScope("ping:user-initialization", x => {
            x.SetupUserScopeServices(userProfile);
            x.SetupBackgroundServiceServices();
        }))
        {
            var commandsQueue = scope.Resolve<UserCommandsQueue>();
            var executePendingCommandsPhase = scope.Resolve<IExecutePendingCommandsPhase>();
            var synchronizationEffects = scope.Resolve<ISynchronizationEffectsRegistry>();
            var stateChangesLog = scope.Resolve<StateChangesLog>();

            // The command carries the identity fields from authData plus the caller's language and
            // time zone. It is only queued here; the execute phase below applies it.
            await commandsQueue.EnqueueCommand(new InitializeOwnUser(CommandsSource)
            {
                Email = authData.UserEmail,
                AccountId = authData.AccountId,
                DisplayName = authData.UserDisplayName,
                UserId = authData.UserId,
                KnownLanguage = knownLanguage,
                HasEmailConfirmed = authData.HasEmailConfirmed,
                TimeZone = timezone
            });

            // The state change is recorded first to obtain a correlation token, which links this
            // execution to the MarkChangeFinishedAsync call below.
            var correlationToken = await stateChangesLog.RecordChangeForUserAsync(userProfile.UserId, "user-initialization");
            var context = new StateSynchronizationContext(CancellationToken.None, CancellationToken.None, correlationToken, userProfile.UserId);
            // The profile is not yet marked initialized here, since Initialize marks it only after
            // this method returns; Allow is the strategy passed for that state. Both cancellation
            // tokens are None, so nothing here can cancel the execution.
            var result = executePendingCommandsPhase.Execute(UninitializedProfileHandlingStrategy.Allow, context);
            // A failed phase, or even one failed command, aborts initialization. The exception
            // skips broadcasting effects and marking the change finished.
            if (!result.IsSuccessful || result.Data.FailedCommands.Any())
            {
                var failedCommandNames = string.Join(",", result.Data.FailedCommands.Select(x => x.GetType().Name));
                _log.LogError("Profile initialization has failed for user {UserId}, failed commands: {FailedCommands}", authData.UserId, failedCommandNames);
                throw new Exception("Profile initialization has failed");
            }

            // Effects are broadcast only after success, and before the change is marked finished.
            synchronizationEffects.BroadcastEffects();
            await stateChangesLog.MarkChangeFinishedAsync(userProfile.UserId, correlationToken);
        }
    }

    /// <summary>
    /// Uses the same kind of child scope as InitializeOwnUser, but only enqueues the command and
    /// does not run the execute phase.
    /// </summary>
    private async Task SetInitialManagementMode(UserProfile userProfile)
    {
        using (var scope = _parentScope.BeginLifetimeScope("ping:user-initialization", x => {
            x.SetupUserScopeServices(userProfile);
            x.SetupBackgroundServiceServices();
        }))
        {
            var commandsQueue = scope.Resolve<UserCommandsQueue>();
            await commandsQueue.EnqueueCommand(new SetInitialIssuesManagementMode(CommandsSource)
            {
                UserId = userProfile.UserId,
                ManagementMode = ManagementMode.Simple
            });
        }
    }
    
    /// <summary>
    /// A constant source id and an unknown device id identify every command queued by this class.
    /// </summary>
    private class UserInitializationCommandSource: ICommandSource
    {
        public string SourceId => "profile.initializer.user";
        public DeviceId DeviceId { get; } = DeviceId.Unknown;
    }
}
