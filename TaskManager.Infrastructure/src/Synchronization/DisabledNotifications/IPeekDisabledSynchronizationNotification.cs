/*
 * Asynchronously returns the next disabled-synchronization notification; removal is a separate
 * dequeue by user id and incident id.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications;

public interface IPeekDisabledSynchronizationNotification
{
    Task<DisabledSynchronizationNotification> Peek();
}
