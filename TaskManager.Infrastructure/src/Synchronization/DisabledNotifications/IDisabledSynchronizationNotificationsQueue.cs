namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications;

/// <summary>
/// The store of disabled synchronization notifications waiting to be reported.
/// </summary>
public interface IDisabledSynchronizationNotificationsQueue : IPeekDisabledSynchronizationNotification,
    IDequeueDisabledSynchronizationNotification
{
}
