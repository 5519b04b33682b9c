/*
 * Processes the avatar upload queue synchronously and takes a CancellationToken.
 */
namespace TaskManager.Infrastructure.Avatars;

public interface IProcessAvatarsUploadQueue
{
    void Process(CancellationToken token);
}
