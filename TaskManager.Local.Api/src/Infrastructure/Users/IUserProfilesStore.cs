using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Local.Api.Infrastructure.Users;

public interface IUserProfilesStore
{
    IEnumerable<UserProfile> GetAll();
    
    /// <summary>
    /// Return all user profiles that have not been initialized yet
    /// </summary>
    IEnumerable<UserProfile> GetUninitializedAccounts();

    /// <summary>
    /// Returns null when no profile exists for the user.
    /// </summary>
    UserProfile? GetByUserId(Id<User> userId);
    Task<UserProfile?> GetByUserIdAsync(Id<User> userId);

    /// <summary>
    /// Returns null when no profile is current, for example before sign-in.
    /// </summary>
    UserProfile? GetCurrentProfile();
    /// <summary>
    /// isCurrent marks whether this profile becomes the current one.
    /// </summary>
    void Store(UserProfile profile, bool isCurrent);

    Task RemoveAuthDataAsync(Id<User> userId);

    /// <summary>
    /// Tokens are nullable, so either one may be absent.
    /// </summary>
    void ClearExpiredCredentials(UserProfile profile, string? accessToken, string? refreshToken);
    /// <summary>
    /// The refresh token is optional; the access token, token type and expiry are required.
    /// </summary>
    void SetCredentials(UserProfile profile, string accessToken, string? refreshToken, string tokenType, DateTime expiresAt);

    bool IsInitialized();
    void MarkAsUpgraded(UserProfile profile);
    void ResetRebuildViews(UserProfile profile);

    void MarkAsInitialized(UserProfile profile);

    void SetHasPassword(UserProfile userProfile);

    /// <summary>
    /// Returns null when no version has been recorded yet.
    /// </summary>
    string? GetApplicationDatabaseVersion();

    void SetApplicationDatabaseVersion(string version);
    
    void DisableSynchronization(UserProfile profile);

    /// <summary>
    /// Both overloads undo DisableSynchronization; one targets a given user, the other takes no
    /// user.
    /// </summary>
    void RestoreSynchronization();
    
    void RestoreSynchronization(Id<User> userId);

    Task DeleteAsync(Id<User> profileUserId);

    /// <summary>
    /// The new email applies to local and server change (!!). In scenario where SQLite database has not
    /// been upgraded yet, it should still work, since the column UserEmail would have the same meaning
    /// even in the old database version. And when the database later gets upgraded, both email variants
    /// would be moved to the *Credentials* columns, previous email to *CurrentEmail* columns, and the
    /// new email immediately to *NewEmail* columns. Whenever the user verifies a new email (by visiting
    /// the magic verification link), a synchronization to the current instance is requested, which will
    /// call *HandleEmailChange* to get the new email settled to the *CurrentEmail* columns.
    /// </summary>
    Task SetEmail(Id<User> userId, string newEmail);
}
