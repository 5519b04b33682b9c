/*
 * Reads and writes the application database version as a string in the user profiles store, and
 * treats a null or empty stored value as version 0.0.0.0.
 */
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.ApplicationUpdates;

internal class ApplicationDatabase
{
    public static Version NewEmptyApplicationDbVersion = new(0, 0, 0, 0);

    private readonly IUserProfilesStore _userProfilesStore;

    public ApplicationDatabase(IUserProfilesStore userProfilesStore)
    {
        _userProfilesStore = userProfilesStore;
    }

    public Version Version
    {
        get
        {
            var currentVersion = _userProfilesStore.GetApplicationDatabaseVersion();

            if (string.IsNullOrEmpty(currentVersion))
            {
                return NewEmptyApplicationDbVersion;
            }

            return Version.Parse(currentVersion);
        }
        set => _userProfilesStore.SetApplicationDatabaseVersion(value.ToString());
    }

    /// <summary>
    /// Only null counts as uninitialized here, so an empty stored string reports initialized while
    /// Version still returns 0.0.0.0.
    /// </summary>
    public bool IsInitialized => _userProfilesStore.GetApplicationDatabaseVersion() != null;
}
