/*
 * Declares two asynchronous uploads. Each takes a user profile, a user id, a string identifier, an
 * issue id and a source Stream, plus cancellation. One returns an UploadResult and the other a
 * RecordingUploadResult.
 */
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using System.IO;

namespace TaskManager.Infrastructure.FilesStorage
{
    public interface IUploadFileToStorage
    {
        Task<UploadResult> Upload(UserProfile userProfile, Id<User> issueCreatorId, string attachmentId, Id<Issue> issueId, Stream fileStream, CancellationToken cancellationToken);

        Task<RecordingUploadResult> UploadRecording(UserProfile userProfile, Id<User> userId, string toString, Id<Issue> issueId, Stream uploadStream, CancellationToken cancellationToken);
    }
}
