/*
 * Refreshes and revokes stored user access tokens, one caller per user at a time. Both TryRefresh
 * and Revoke take a per-user AsyncLock from a static map, re-read the profile from
 * IUserProfilesService inside the lock and only then decide. This lets concurrent callers holding
 * the same expired token make a single refresh: the first one calls the auth client and stores the
 * new credentials, and later callers see that the stored token changed and return it. A refresh
 * the auth client rejects clears the stored credentials. If the user no longer exists, the profile
 * is queued for destruction.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Profiles.Disposal;
using Nito.AsyncEx;

namespace TaskManager.Infrastructure.Auth;

public class SynchronizedUserAccessTokenService : IRefreshUserAccessToken, IRevokeUserAccessToken
{
    /// <summary>
    /// Precompiled LoggerMessage delegates; most take only the user id, and each EventId has a name
    /// but the default numeric id.
    /// </summary>
    private static readonly Action<ILogger, string, Exception> LogNotExistingUserProfile =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "NotExistingUserProfile"),
            "Cannot find profile for user: {userId}");

    private static readonly Action<ILogger, string, Exception> LogRefreshTokenError =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "RefreshTokenError"),
            "Cannot refresh token for user: {userId}");
    
    private static readonly Action<ILogger, string, Exception> LogWaitingForUserLock =
        LoggerMessage.Define<string>(
            LogLevel.Trace,
            new EventId(default, "UserLockWait"),
            "Waiting for user lock for user: {userId}");
    
    private static readonly Action<ILogger, string, Exception> LogUserLockAcquired =
        LoggerMessage.Define<string>(
            LogLevel.Trace,
            new EventId(default, "UserLockAcquired"),
            "Lock for user: {userId} has been acquired.");
    
    
    private static readonly Action<ILogger, string, Exception> LogNotExistingRefreshToken =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "NoRefreshToken"),
            "User: {userId} has no valid refresh token");
    
    private static readonly Action<ILogger, string, Exception> LogNotExistingAccessToken =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "NoAccessToken"),
            "User: {userId} has no valid access token");
    
    private static readonly Action<ILogger, string, Exception> LogAccessTokenMismatch =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "AccessTokenMismatch"),
            "User: {userId} access token mismatched");
    
    private static readonly Action<ILogger, string, Exception> LogInvalidGrant =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(default, "InvalidGrant"),
            "Invalid grant while refreshing token for user {userId}, logging out");
    
    private static readonly Action<ILogger, string, Exception> LogRevokeToken =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "RefreshToken"),
            "Revoke token for user: {userId}");
    
    private static readonly Action<ILogger, string, Exception> LogRevokeTokenError =
        LoggerMessage.Define<string>(
            LogLevel.Debug,
            new EventId(default, "RefreshTokenError"),
            "Cannot revoke token for user: {userId}");
    
    private static readonly Action<ILogger, string, DateTime, Exception> LogTokenHasChanged =
        LoggerMessage.Define<string, DateTime>(
            LogLevel.Debug,
            new EventId(default, "TokenHasChanged"),
            "Token has changed, using new token for user: {userId} expiring at {expiresAt}");

    private static readonly Action<ILogger, string, Exception> EnqueueUserProfileDestructionError =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(default, "EnqueueUserProfileDestructionError"),
            "User {userId} removed, enqueueing profile destruction error");
    
    /// <summary>
    /// Static, so every instance of this service shares the same per-user lock; GetUserLock creates
    /// at most one AsyncLock per user id.
    /// </summary>
    private static readonly IDictionary<Id<User>, AsyncLock> UserLocks = new ConcurrentDictionary<Id<User>, AsyncLock>();
    
    /// <summary>
    /// Guards only the creation of new entries in UserLocks, not token work.
    /// </summary>
    private static readonly object SyncRoot = new();

    private readonly IUserProfilesService _userProfiles;
    private readonly IAuthClient _authClient;
    private readonly IUserProfilesDestructionQueue _userProfilesDestructionQueue;
    private readonly ILogger _logger;
    
    public SynchronizedUserAccessTokenService(
        IUserProfilesService userProfiles,
        IAuthClient authClient, 
        ILoggerFactory loggerFactory,
        IUserProfilesDestructionQueue userProfilesDestructionQueue)
    {
        _userProfiles = userProfiles;
        _authClient = authClient;
        _userProfilesDestructionQueue = userProfilesDestructionQueue;
        _logger = loggerFactory.CreateLogger("Users.Auth");
    }

    /// <summary>
    /// Convenience overload that cannot be cancelled.
    /// </summary>
    public Task<string> TryRefresh(Id<User> userId, string accessTokenToRefresh) => 
        TryRefresh(userId, accessTokenToRefresh, CancellationToken.None);

    /// <summary>
    /// Returns the access token the caller should use next, or null when there is no profile or the
    /// refresh grant was rejected.
    /// </summary>
    public async Task<string> TryRefresh(Id<User> userId, string accessTokenToRefresh, CancellationToken cancellationToken)
    {
        LogWaitingForUserLock(_logger, userId, null);
        // The lock is held across the awaited auth call, so a second caller for the same user
        // waits here and then meets the changed-token check below.
        using (await GetUserLock(userId).LockAsync(cancellationToken))
        {
            LogUserLockAcquired(_logger, userId, null);
            var profile = _userProfiles.GetByUserId(userId);
            if (profile is null)
            {
                LogNotExistingUserProfile(_logger, userId, null);
                return null;
            }

            // Without a refresh token nothing can be renewed, so the current token, possibly null,
            // is handed back unchanged.
            if (string.IsNullOrWhiteSpace(profile.RefreshToken))
            {
                LogNotExistingRefreshToken(_logger, userId, null);
                return profile.AccessToken;
            }

            // Example: callers A and B both hold the token "t1". A refreshes and stores "t2"; B
            // then enters with "t1", sees "t2" stored and returns it with no second refresh. A
            // null stored token falls through to a refresh.
            if (accessTokenToRefresh != profile.AccessToken && profile.AccessToken is not null)
            {
                LogTokenHasChanged(_logger, userId, profile.ExpiresAt, null);
                return profile.AccessToken;
            }

            // The last chance to stop before the network call; once the refresh starts, this token
            // is not passed on to it.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            try
            {
                var data = await _authClient.Refresh(profile.DisplayName, profile.RefreshToken);
                // A null result counts as a rejected grant: the stored credentials are cleared and
                // the method returns null through data?.AccessToken.
                if (data is null)
                {
                    LogInvalidGrant(_logger, userId, null);
                    _userProfiles.ClearExpiredCredentials(profile, profile.AccessToken, profile.RefreshToken);
                }
                else
                {
                    _userProfiles.SetCredentials(
                        profile, 
                        data.AccessToken, 
                        data.RefreshToken, 
                        data.TokenType, 
                        data.ExpiresAt);
                }
                
                return data?.AccessToken;
            }
            catch (UserNotExists)
            {
                // Queues the profile for destruction, then rethrows so the caller still sees
                // UserNotExists; the general catch below does not catch it again.
                EnqueueUserProfileDestructionError(_logger, userId, null);
                await _userProfilesDestructionQueue.EnqueueUserProfileDestruction(userId);
                throw;
            }
            catch (Exception e)
            {
                LogRefreshTokenError(_logger, userId, e);
                throw;
            }
        }
    }

    /// <summary>
    /// Clears the stored credentials only if the caller's token is still the stored one; a missing
    /// profile, a missing token or a mismatch returns quietly.
    /// </summary>
    public async Task Revoke(Id<User> userId, string accessToken, CancellationToken cancellationToken)
    {
        LogWaitingForUserLock(_logger, userId, null);
        
        using (await GetUserLock(userId).LockAsync(cancellationToken))
        {
            LogUserLockAcquired(_logger, userId, null);
            var profile = _userProfiles.GetByUserId(userId);
            if (profile is null)
            {
                LogNotExistingUserProfile(_logger, userId, null);
                return;
            }

            if (string.IsNullOrWhiteSpace(profile.AccessToken))
            {
                LogNotExistingAccessToken(_logger, userId, null);
                return;    
            }

            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            // Ordinal match guards against revoking a token that a concurrent refresh has already
            // replaced; in that case the newer credentials are kept.
            if (!string.Equals(profile.AccessToken, accessToken, StringComparison.Ordinal))
            {
                LogAccessTokenMismatch(_logger, userId, null);
                return;    
            }

            try
            {
                LogRevokeToken(_logger, userId, null);
                // The caller's token equals the stored one here, and the stored refresh token is
                // cleared along with it.
                _userProfiles.ClearExpiredCredentials(profile, accessToken, profile.RefreshToken);
            }
            catch (Exception e)
            {
                LogRevokeTokenError(_logger, userId, e);
                throw;
            }
        }
    }

    /// <summary>
    /// Double-checked creation: the first lookup avoids the monitor on the common path, and the
    /// second, under SyncRoot, stops two threads from adding different locks for one user.
    /// </summary>
    private static AsyncLock GetUserLock(Id<User> userId)
    {
        AsyncLock result = null;
        if (!UserLocks.TryGetValue(userId, out result))
        {
            lock (SyncRoot)
            {
                if (!UserLocks.TryGetValue(userId, out result))
                {
                    result = new AsyncLock();
                    UserLocks.Add(userId, result);
                }
            }
        }

        return result;
    }
}
