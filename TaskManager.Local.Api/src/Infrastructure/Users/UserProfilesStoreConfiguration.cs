/*
 * Builds the SQLite connection string for profiles.db under the configured base path. Pooling is
 * off, so disposing a connection closes the database file instead of keeping it open in a pool.
 */
using System.IO;
using Microsoft.Data.Sqlite;

namespace TaskManager.Local.Api.Infrastructure.Users;

public class UserProfilesStoreConfiguration : IConfigureUserProfilesStore
{
    public UserProfilesStoreConfiguration(IConfigureUserProfiles userProfilesConfiguration)
    {
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(userProfilesConfiguration.BasePath, "profiles.db"),
            Pooling = false,
        };
        ConnectionString = connectionString.ConnectionString;
    }

    public string ConnectionString { get; }
}
