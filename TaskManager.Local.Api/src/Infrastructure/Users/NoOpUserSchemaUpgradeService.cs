using TaskManager.Application;

namespace TaskManager.Local.Api.Infrastructure.Users;

/// <summary>
/// No-Op because schema upgrades are handled during profile creation.
/// </summary>
public class NoOpUserSchemaUpgradeService : IUserSchemaUpgradeService
{
    /// <summary>
    /// Both methods complete at once and do nothing.
    /// </summary>
    public Task UpgradeSchemaAsync(UserProfile profile, bool isAlreadyMigrated)
    {
        return Task.CompletedTask;
    }

    public Task UpgradeSchemaForActiveUsersAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
