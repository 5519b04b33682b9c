/*
 * Declares asynchronous notifications for a state change and for the initial change id string.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.PushNotifications.StateChangedNotifications;

public interface IStateChangedNotifications
{
    Task StateChanged();

    Task InitialChangeId(string changeId);
}
