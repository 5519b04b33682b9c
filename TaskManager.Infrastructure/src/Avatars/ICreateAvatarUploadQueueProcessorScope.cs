/*
 * Creates an avatar upload queue processor scope for one UserProfile. The scope it returns is
 * IDisposable.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Avatars;

public interface ICreateAvatarUploadQueueProcessorScope
{
    IAvatarUploadQueueProcessorScope Create(UserProfile userProfile);
}
