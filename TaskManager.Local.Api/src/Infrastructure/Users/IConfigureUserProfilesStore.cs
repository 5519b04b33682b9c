/*
 * Exposes the connection string setting for the user profiles store.
 */
namespace TaskManager.Local.Api.Infrastructure.Users;

public interface IConfigureUserProfilesStore
{
    string ConnectionString { get; }
}
