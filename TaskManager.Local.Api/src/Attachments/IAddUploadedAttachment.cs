/*
 * Declares the contract for attaching an uploaded attachment to its issue.
 */
namespace TaskManager.Local.Api.Attachments;

public interface IAddUploadedAttachment
{
    Task AddAttachmentToIssue(long attachmentId);
}
