/*
 * Declares starting an attachment upload, returning an upload queue item for the given issue
 * creator, issue, attachment id, uploader, name and file path.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.AttachmentsUploadQueue;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
/// <summary>
/// Initializes an attachment upload process.
/// </summary>
public interface IInitializeAttachmentUpload
{
  Task<AttachmentsUploadQueueItem> Initialize(Id<User> issueCreatorId, Id<Issue> issueId, long attachmentId, Id<User> uploaderId, string name, string filePath);
}
