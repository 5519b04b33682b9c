using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application;
/// <summary>
/// Holds the local user profiles: the current one, credentials, per-device login state,
/// initialization and synchronization flags.
/// </summary>
public interface IUserProfilesService
{
  UserProfile GetCurrentUserProfile();
  IEnumerable<UserProfile> GetAll();
  IEnumerable<UserProfile> GetLoggedInUsers();
  UserProfile GetByUserId(Id<User> userId);
  Task<UserProfile> GetByUserIdAsync(Id<User> userId);
  /// <summary>
  /// Takes a plain string id, unlike the other lookups, which take a typed user id.
  /// </summary>
  Task<UserProfile> GetUncheckedByUserIdAsync(string getUserId);
  UserProfile Create(
    Id<User> userId,
    string displayName,
    string accessToken,
    string refreshToken,
    string tokenType,
    DateTime expiresAt);
  /// <summary>
  /// Changes which profile GetCurrentUserProfile returns.
  /// </summary>
  void SetAsCurrent(UserProfile userProfile);
  /// <remarks>
  /// This method may internally call an update of the user profile in the database,
  /// so it would be not recommended to call it synchronously, unless it is about the current user profile.
  /// </remarks>
  Task MarkLoggedOnDeviceAsync(Id<User> userId, DeviceId deviceId);
  /// <summary>
  /// Logs out from one device; LogOutAllDevicesAsync covers every device of the user.
  /// </summary>
  Task LogOutAsync(Id<User> userId, DeviceId deviceId);
  Task LogOutAllDevicesAsync(Id<User> userId);
  /// <summary>
  /// Receives the old tokens, presumably so that only credentials that still match them are
  /// cleared.
  /// </summary>
  void ClearExpiredCredentials(UserProfile profile, string accessToken, string refreshToken);
  void SetCredentials(
    UserProfile profile, string accessToken, string refreshToken, string tokenType, DateTime expiresAt);
  bool IsInitialized();
  void MarkAsInitialized(UserProfile userProfile);
  IEnumerable<UserProfile> GetUninitializedAccounts();
  void SetHasPassword(UserProfile userProfile);
  void DisableSynchronization(UserProfile userProfile);
  /// <summary>
  /// The overload without an id and the one with a user id differ only in scope.
  /// </summary>
  void RestoreSynchronization();
  void RestoreSynchronization(Id<User> userId);
  /// <summary>
  /// Observers are registered per user id, so a logout notifies only the observers of that user.
  /// </summary>
  void RegisterUserLogoutObserver(Id<User> userId, IObserveUserProfileLogout observer);
  void UnregisterUserLogoutObserver(Id<User> userId, IObserveUserProfileLogout observer);
  Task SetEmail(UserProfile userProfile, string newEmail);
}
