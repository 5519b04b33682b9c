/*
 * Asynchronously removes the notification identified by a user id and an incident id.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications;

public interface IDequeueDisabledSynchronizationNotification
{
    Task Dequeue(string userId, string incidentId);
}
