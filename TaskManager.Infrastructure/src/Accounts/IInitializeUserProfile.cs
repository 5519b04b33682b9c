using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Accounts;

public interface IInitializeUserProfile
{
    /// <summary>
    /// Builds the profile from sign-in data, the device and the client's language and time zone.
    /// </summary>
    Task<UserProfile> InitializeUserProfile(
        AuthData authData, DeviceId deviceId, string knownLanguage, string timeZone);

    /// <summary>
    /// The same with no time zone from the client.
    /// </summary>
    Task<UserProfile> InitializeUserProfile(AuthData authData, DeviceId deviceId, string knownLanguage)
        => InitializeUserProfile(authData, deviceId, knownLanguage, null!);
}
