/*
 * Declares an asynchronous push of a changed SynchronizationStatus.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Synchronization;

public interface ISynchronizationStatusNotifications
{
    Task StatusChanged(SynchronizationStatus status);
}
