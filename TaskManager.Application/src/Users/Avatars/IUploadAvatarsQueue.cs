using System.Threading.Tasks;

namespace TaskManager.Application.Users.Avatars
{
    public interface IUploadAvatarsQueue
    {
        /// <summary>
        /// Pushes the specified user avatar to the task processing queue.
        /// </summary>
        Task PushForUserAsync(string filePath);
        /// <summary>
        /// Pushes the specified workgroup avatar to the task processing queue.
        /// </summary>
        Task PushForWorkgroupAsync(string workgroupId, string filePath);
        /// <summary>
        /// Returns the next queued avatar, which stays queued until passed to Remove.
        /// </summary>
        AvatarUploadQueueItem FetchNext();
        void Remove(AvatarUploadQueueItem item);
    }
}
