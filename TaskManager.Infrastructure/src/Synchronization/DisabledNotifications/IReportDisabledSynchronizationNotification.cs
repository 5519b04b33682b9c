/*
 * Asynchronously reports a disabled-synchronization notification together with the client version,
 * client platform and user profile.
 */
using System.Threading.Tasks;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications;

public interface IReportDisabledSynchronizationNotification
{
    Task Report(string clientVersion, string clientPlatform, UserProfile profile, DisabledSynchronizationNotification notification);
}
