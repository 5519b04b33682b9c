using System.Threading;
namespace TaskManager.Application;
/// <summary>
/// Tries to upgrade the database schema for the user.
/// </summary>
public interface IUserSchemaUpgradeService
{
  /// <summary>
  /// Set isAlreadyMigrated when the caller has already migrated this profile.
  /// </summary>
  Task UpgradeSchemaAsync(UserProfile profile, bool isAlreadyMigrated = false);
  /// <summary>
  /// Runs the upgrade across active users and can be cancelled between them.
  /// </summary>
  Task UpgradeSchemaForActiveUsersAsync(CancellationToken cancellationToken);
}
