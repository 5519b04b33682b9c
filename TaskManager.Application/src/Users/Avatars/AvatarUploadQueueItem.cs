/*
 * Queue entry linking an avatar file to a user; the constructor fixes id, file name and user,
 * while WorkgroupId can be set only in an object initializer.
 */
namespace TaskManager.Application.Users.Avatars;

public class AvatarUploadQueueItem
{
    public AvatarUploadQueueItem(long id, string fileName, string userId)
    {
        Id = id;
        FileName = fileName;
        UserId = userId;
    }

    public long Id { get; protected set; }
    public string FileName { get; protected set; }
    public string UserId { get; protected set; }

    public string WorkgroupId { get; init; }
}
