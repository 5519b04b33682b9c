/*
 * Builds a thumbnail URL from the attachment, issue creator and issue ids.
 */
namespace TaskManager.ReadModel.Issues;

public interface ICreateAttachmentThumbnailUrl
{
    string CreateThumbnailUrl(string attachmentId, string issueCreatorId, string issueId);
}
