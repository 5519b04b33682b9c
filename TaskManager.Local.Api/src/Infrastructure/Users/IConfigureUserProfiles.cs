/*
 * Exposes the base path setting used for user profiles.
 */
namespace TaskManager.Local.Api.Infrastructure.Users;

public interface IConfigureUserProfiles
{
    string BasePath { get; }
}
