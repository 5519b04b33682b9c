using TaskManager.Application.Attachments;
using TaskManager.Application.Issues;
using TaskManager.Domain.AttachmentsUploadQueue;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Local.Api.Attachments;

// Try to add attachment that has been uploaded. (If not, ask the sync engine to add it once it is uploaded).
public class AddUploadedAttachmentService : IAddUploadedAttachment
{
    private readonly IAttachmentsUploadQueueRepository _uploadQueue;
    private readonly IDispatchCommand _commands;

    public AddUploadedAttachmentService(IAttachmentsUploadQueueRepository uploadQueue, IDispatchCommand commands)
    {
        _uploadQueue = uploadQueue;
        _commands = commands;
    }

    /// <summary>
    /// Sends the add command only for items already marked uploaded; otherwise the pending request is
    /// recorded.
    /// </summary>
    public async Task AddAttachmentToIssue(long attachmentId)
    {
        var queueItem = await _uploadQueue.GetByAttachmentId(attachmentId);

        if (queueItem.Uploaded)
        {
            await _commands.SendAsync(new AddAttachment
            {
                Name = queueItem.Name,
                AttachmentId = queueItem.AttachmentId,
                AuthorId = queueItem.UploaderId,
                IssueId = queueItem.IssueId,
                IsThumbnailAvailable = queueItem.IsThumbnailAvailable,
                Size = queueItem.Size,
                Uploaded = true,
                Extension = queueItem.Extension
            });
            // The queue entry is removed only after the command has been sent.
            _uploadQueue.RemoveItem(queueItem.AttachmentId);
            return;
        }
        
        await _uploadQueue.RequestAddToIssueAfterUpload(queueItem.AttachmentId);
    }
}
