/*
 * Manages local user profiles in single-device mode on top of IUserProfilesStore. Reads are
 * wrapped so that a SQLite "no such …" error stops the application and returns null or an empty
 * result instead of throwing. Create builds a per-user folder and SQLite database, stores the
 * profile as not current and runs Initialize to migrate it. Logout clears auth data, publishes
 * UserLoggedOutMessage and notifies observers held in a static dictionary. Those observers are
 * added and removed through RegisterUserLogoutObserver and UnregisterUserLogoutObserver.
 */
using TaskManager.Application;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Autofac;
using System.Collections.Concurrent;
using TaskManager.Common;
using TaskManager.Common.Messaging;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Extensions.Logging;
using TaskManager.Client.Api.Migration;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.DB;
using Microsoft.Extensions.Hosting;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using TaskManager.Common.Extensions.Task;

// ReSharper disable InconsistentlySynchronizedField

namespace TaskManager.Local.Api.Infrastructure.Users;

public class UserProfilesService : IUserProfilesService
{
    /// <summary>
    /// Static, so observers registered through any instance of this service are shared by all of
    /// them. The inner lists are plain List instances guarded by locking on the list itself.
    /// </summary>
    private static readonly ConcurrentDictionary<Id<User>, List<IObserveUserProfileLogout>> UserLogoutObservers = new();

    #region private fields

    private readonly IUserProfilesStore _store;
    private readonly IConfigureUserProfiles _configuration;
    private readonly IStoreRemoteStreamsState _remoteStreamsStateStore;
    private readonly ILifetimeScope _scope;
    private readonly IPublishMessage _messages;
    private readonly ApplicationInfo _applicationInfo;
    private readonly ICreateConflictedPushOperationsCounter _conflictedPushOperationsCounterFactory;
    private readonly IHostApplicationLifetime _applicationLifetime;
    private readonly ILogger _log;

    #endregion

    #region cotr

    public UserProfilesService(
        IUserProfilesStore store,
        IConfigureUserProfiles configuration,
        IStoreRemoteStreamsState remoteStreamsStateStore,
        ILifetimeScope scope,
        IPublishMessage messages,
        ApplicationInfo applicationInfo,
        ICreateConflictedPushOperationsCounter conflictedPushOperationsCounterFactory,
        ILoggerFactory loggerFactory,
        IHostApplicationLifetime applicationLifetime)
    {
        _store = store;
        _configuration = configuration;
        _remoteStreamsStateStore = remoteStreamsStateStore;
        _scope = scope;
        _messages = messages;
        _applicationInfo = applicationInfo;
        _conflictedPushOperationsCounterFactory = conflictedPushOperationsCounterFactory;
        _applicationLifetime = applicationLifetime;

        _log = loggerFactory.CreateLogger("UserProfilesService");
    }

    #endregion

    #region IUserProfilesService

    /// <summary>
    /// A SqliteException that TryHandleCorruptedProfilesDb accepts stops the application and yields
    /// null; every other exception is rethrown.
    /// </summary>
    public UserProfile GetCurrentUserProfile()
    {
        try
        {
            return _store.GetCurrentProfile();
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return null;
            }
            
            throw;
        }
    }

    /// <summary>
    /// Order matters: the schema is migrated on the profile's database first, then the user-scoped
    /// IMigrateSchema runs. Only if that returns does the store mark the profile upgraded and reset
    /// its view rebuild.
    /// </summary>
    private void Initialize(UserProfile profile)
    {
        // Ensure the database schema exists before the user is migrated.
        var dbMigrator = new DbMigrator(profile.ConnectionString, NullLogger.Instance);
        dbMigrator.PerformSchemaMigration();

        // A user lifetime scope wrapped in a background-service scope, disposed at the end of the
        // block together with everything resolved from it.
        using (ILifetimeScope scope = _scope.BeginUserLifetimeScope("ping:user-initialization", profile).BeginBackgroundServiceScope())
        {
            ILogger logger = scope.Resolve<ILoggerFactory>().CreateLogger(GetType().Name);

            using (logger.BeginUserScope(profile.UserId, profile.InstanceId))
            {
                IMigrateSchema migration = scope.Resolve<IMigrateSchema>();

                logger.LogInformation("Migrating user {userId}", profile.UserId.Value);
                migration.Migrate(_applicationInfo);

                _store.MarkAsUpgraded(profile);
                _store.ResetRebuildViews(profile);
            }
        }
    }

    public IEnumerable<UserProfile> GetAll()
    {
        try
        {
            return _store.GetAll();
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return Enumerable.Empty<UserProfile>();
            }
            
            throw;
        }
    }

    /// <summary>
    /// Only the current profile counts as logged in, so the result holds zero or one profile.
    /// </summary>
    public IEnumerable<UserProfile> GetLoggedInUsers()
    {
        try
        {
            UserProfile? profile = GetCurrentUserProfile();
            if (profile is null)
            {
                return Enumerable.Empty<UserProfile>();
            }

            return new[] { profile };
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return Enumerable.Empty<UserProfile>();
            }
            
            throw;
        }
    }

    public IEnumerable<UserProfile> GetUninitializedAccounts()
    {
        try
        {
            return _store.GetUninitializedAccounts();
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return Enumerable.Empty<UserProfile>();
            }
            
            throw;
        }
    }

    public void SetHasPassword(UserProfile userProfile)
    {
        _store.SetHasPassword(userProfile);
    }

    public UserProfile? GetByUserId(Id<User> userId)
    {
        try
        {
            return _store.GetByUserId(userId);
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return null;
            }
            
            throw;
        }
    }

    public async Task<UserProfile?> GetByUserIdAsync(Id<User> userId)
    {
        try
        {
            return await _store.GetByUserIdAsync(userId);
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return null;
            }
            
            throw;
        }
    }

    /// <summary>
    /// Parses the raw id first; an exception from parsing reaches the catch and is rethrown unless
    /// it passes the corrupted-database check.
    /// </summary>
    public async Task<UserProfile?> GetUncheckedByUserIdAsync(string userId)
    {
        try
        {
            return await GetByUserIdAsync(Id<User>.Parse(userId));
        }
        catch (Exception exception)
        {
            if (TryHandleCorruptedProfilesDb(exception))
            {
                return null;
            }
            
            throw;
        }
    }

    /// <summary>
    /// Steps: ensure BasePath/profiles exists, wipe and recreate profiles/&lt;userId&gt;, seed
    /// local.db from template.db if present, then store the profile as not current and run
    /// Initialize. Filesystem failures are only logged, so creation continues to the store and
    /// migration.
    /// </summary>
    public UserProfile Create(
        Id<User> userId,
        string displayName,
        string accessToken,
        string refreshToken,
        string tokenType,
        DateTime expiresAt)
    {
        // Ensure the Profiles root exists so we return consistent paths even if it was deleted externally
        var profilesRoot = Path.Combine(_configuration.BasePath, "profiles");
        if (!Directory.Exists(profilesRoot))
        {
            try
            {
                Directory.CreateDirectory(profilesRoot);
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Cannot create profiles root directory {ProfilesRoot}", profilesRoot);
            }
        }

        var userProfileBasePath = Path.Combine(profilesRoot, userId.ToString());

        // Removes leftovers from an earlier profile. If deletion fails, the old local.db stays;
        // the copy below with overwrite:false then throws, which is logged, and the old file is
        // kept.
        if (Directory.Exists(userProfileBasePath))
        {
            _log.LogWarning("Profile base path {ProfileBasePath} already exists, removing it", userProfileBasePath);

            try
            {
                Directory.Delete(userProfileBasePath, recursive: true);
                _log.LogDebug("Profile base path removed successfully");
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Error removing profile base path {ProfileBasePath}", userProfileBasePath);
            }
        }

        try
        {
            Directory.CreateDirectory(userProfileBasePath);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Cannot create profile base path {ProfileBasePath}", userProfileBasePath);
        }

        var localDbPath = Path.Combine(userProfileBasePath, "local.db");
        var templateDbPath = Path.Combine(_configuration.BasePath, "template.db");

        // Seeding is best-effort; without a template, local.db is left for Initialize's schema
        // migration at the same path.
        if (File.Exists(templateDbPath))
        {
            try
            {
                _log.LogDebug("Trying to copy templateDb from {TemplateDbPath} to {ProfileBasePath}", templateDbPath, localDbPath);
                File.Copy(templateDbPath, localDbPath, overwrite: false);
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Error copying template db from {TemplateDbPath} to {UserDbPath}", templateDbPath, localDbPath);
            }
        }

        // Only DataSource is set, so every other connection option keeps its default.
        var connectionStringBuilder = new SqliteConnectionStringBuilder();
        connectionStringBuilder.DataSource = localDbPath;

        var userProfile = new UserProfile(
            userId, 
            displayName, 
            userProfileBasePath, 
            connectionStringBuilder.ConnectionString, 
            accessToken, 
            refreshToken, 
            tokenType, 
            expiresAt);

        // False here, while SetAsCurrent passes true, so a newly created profile is not current
        // until SetAsCurrent is called.
        _store.Store(userProfile, false);

        Initialize(userProfile);

        return userProfile;
    }

    public void SetAsCurrent(UserProfile userProfile)
    {
        // The existing current profile is stored again with false before the new one is stored
        // with true; then cached remote-stream state for the new user is invalidated.
        UserProfile currentUserProfile = _store.GetCurrentProfile();
        _store.Store(currentUserProfile, false);

        _store.Store(userProfile, true);
        _remoteStreamsStateStore.Invalidate(userProfile.UserId);
    }

    public Task MarkLoggedOnDeviceAsync(Id<User> userId, DeviceId deviceId)
    {
        // Single device mode: no-op
        return Task.CompletedTask;
    }

    public async Task LogOutAsync(Id<User> userId, DeviceId deviceId)
    {
        // An unspecified user id is ignored: nothing is removed, notified or published.
        if (Id.IsUnspecified((string)userId))
        {
            return;
        }

        await _store.RemoveAuthDataAsync(userId);

        // Observers are notified on a background task that is not awaited, so callbacks may run
        // after this method has returned and the message has been published. The user's entry is
        // removed after the notification.
        Task.Run(() =>
        {
            if (UserLogoutObservers.TryGetValue(userId, out List<IObserveUserProfileLogout>? observers))
            {
                IObserveUserProfileLogout[] snapshot;
                // The lock is held only to copy the list, so callbacks run without it; an observer
                // that unregisters during its callback changes the list, not the snapshot.
                lock (observers)
                {
                    snapshot = observers.ToArray();
                }

                foreach (IObserveUserProfileLogout observer in snapshot)
                {
                    observer.UserLoggedOut(userId);
                }

                UserLogoutObservers.TryRemove(userId, out observers);
            }
        }).FireAndForget();

        _remoteStreamsStateStore.Invalidate(userId);

        _messages.Publish(new UserLoggedOutMessage(userId));
    }

    public Task LogOutAllDevicesAsync(Id<User> userId)
    {
        // Single device mode: behave like LogOutAsync with unknown device
        return LogOutAsync(userId, DeviceId.Unknown);
    }

    /// <summary>
    /// Credentials are cleared in the store before UserCredentialsExpiredMessage is published.
    /// </summary>
    public void ClearExpiredCredentials(UserProfile profile, string accessToken, string refreshToken)
    {
        _store.ClearExpiredCredentials(profile, accessToken, refreshToken);

        _messages.Publish(new UserCredentialsExpiredMessage(profile.UserId));
    }

    public void SetCredentials(
        UserProfile profile,
        string accessToken,
        string refreshToken,
        string tokenType,
        DateTime expiresAt)
    {
        // The store is written before the in-memory profile, so if the store call throws, the
        // profile object keeps its old tokens.
        _store.SetCredentials(profile, accessToken, refreshToken, tokenType, expiresAt);
        profile.SetAuth(tokenType, accessToken, refreshToken, expiresAt);
    }

    public bool IsInitialized()
    {
        return _store.IsInitialized();
    }

    public void MarkAsInitialized(UserProfile userProfile)
    {
        // The in-memory flag is set first, then the store; the message is published last.
        userProfile.MarkAsInitialized();
        _store.MarkAsInitialized(userProfile);

        _messages.Publish(new UserDataInitializedMigrated(userProfile.UserId));
    }

    public void DisableSynchronization(UserProfile userProfile)
    {
        _store.DisableSynchronization(userProfile);
        userProfile.DisableSynchronization();

        _messages.Publish(new SynchronizationAvailabilityChangedMessage(userProfile.UserId));
    }

    public void RestoreSynchronization()
    {
        _store.RestoreSynchronization();
    }

    public void RestoreSynchronization(Id<User> userId)
    {
        // The conflicted push-operations counter for the user is reset before synchronization is
        // restored in the store and the change is published.
        _conflictedPushOperationsCounterFactory.Create(userId)
            .Reset();

        _store.RestoreSynchronization(userId);
        _messages.Publish(new SynchronizationAvailabilityChangedMessage(userId));
    }

    public void RegisterUserLogoutObserver(Id<User> userId, IObserveUserProfileLogout observer)
    {
        // The first registration for a user creates that user's list; later additions lock on the
        // list because it is a plain List.
        if (!UserLogoutObservers.TryGetValue(userId, out List<IObserveUserProfileLogout>? observers))
        {
            observers = new List<IObserveUserProfileLogout>();
            UserLogoutObservers.TryAdd(userId, observers);
        }

        lock (observers)
        {
            observers.Add(observer);
        }
    }

    public void UnregisterUserLogoutObserver(Id<User> userId, IObserveUserProfileLogout observer)
    {
        if (UserLogoutObservers.TryGetValue(userId, out List<IObserveUserProfileLogout>? observers))
        {
            bool isEmpty;
            lock (observers)
            {
                if (observers.Contains(observer))
                {
                    observers.Remove(observer);
                }

                isEmpty = !observers.Any();
            }

            // Once the list is empty, the user's entry is removed from the shared dictionary.
            if (isEmpty)
            {
                UserLogoutObservers.TryRemove(userId, out observers);
            }
        }
    }

    public Task SetEmail(UserProfile userProfile, string newEmail)
    {
        return _store.SetEmail(userProfile.UserId, newEmail);
    } 
    
    #endregion

    /// <summary>
    /// Accepts only a SqliteException whose message contains "no such", such as SQLite's "no such
    /// table" errors. It sets exit code 255, asks the host to stop and returns true, which lets
    /// callers return null or an empty result.
    /// </summary>
    private bool TryHandleCorruptedProfilesDb(Exception exception)
    {
        if (exception is SqliteException sqliteException)
        {
            if (sqliteException.Message?.Contains("no such") ?? false)
            {
                _log.LogError(sqliteException,
                    "Corrupted profiles database detected, trying to restart application");
                Environment.ExitCode = 255;
                _applicationLifetime.StopApplication();

                return true;
            }
        }

        return false;
    }
}
