namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity;

/// <summary>
/// Request feature whose presence exempts the request from the user migration guard.
/// </summary>
public interface IIgnoreUserMigrationGuard
{
}
