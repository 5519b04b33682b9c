/*
 * Declares asynchronous per-user notifications, keyed by a user id string, for expired
 * credentials, refreshed credentials and logout.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications;

public interface IUserProfileNotifications
{
    Task CredentialsExpired(string userId);

    Task CredentialsRefreshed(string userId);

    Task UserLoggedOut(string userId);
}
