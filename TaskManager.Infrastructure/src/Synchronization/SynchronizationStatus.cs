/*
 * Holds the status values sent to clients when synchronization status changes.
 */
namespace TaskManager.Infrastructure.Synchronization
{
    public class SynchronizationStatus
    {
        public bool IsOnline { get; set; }
        
        public bool HasCredentials { get; set; }
        
        public bool HasOldAppVersion { get; set; }
    }
}
