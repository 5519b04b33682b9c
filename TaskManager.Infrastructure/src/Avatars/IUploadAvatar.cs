/*
 * Uploads an avatar stream for an uploader user id and returns a string, with an overload that
 * also takes a CancellationToken.
 */
namespace TaskManager.Infrastructure.Avatars;

public interface IUploadAvatar
{
    Task<string> Upload(string uploaderUserId, Stream stream);

    Task<string> Upload(string uploaderUserId, Stream stream, CancellationToken cancellationToken);
}
