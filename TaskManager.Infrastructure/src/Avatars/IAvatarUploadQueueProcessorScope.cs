/*
 * A disposable scope that hands out an IProcessAvatarsUploadQueue, so callers dispose the scope
 * after using it.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Avatars;

public interface IAvatarUploadQueueProcessorScope : IDisposable
{
    IProcessAvatarsUploadQueue GetUploadQueueProcessor();
}
