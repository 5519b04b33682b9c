/*
 * Declares a queue of pending attachment uploads: items are added, fetched one at a time, marked
 * uploaded or removed by queue id.
 */
using TaskManager.Domain.AttachmentsUploadQueue;
namespace TaskManager.Application.Attachments;
public interface IAttachmentsUploadQueueRepository
{
  AttachmentsUploadQueueItem? GetNextItem();
  Task<AttachmentsUploadQueueItem?> GetByAttachmentId(long attachmentId);
  void AddItem(AttachmentsUploadQueueItem queueItem);
  void RemoveItem(long queueId);
  void MarkUploaded(long queueId);
  Task RequestAddToIssueAfterUpload(long queueId);
}
