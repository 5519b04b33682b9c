/*
 * Declares an asynchronous notification carrying the read-model Attachment that was uploaded.
 */
using System.Threading.Tasks;
using TaskManager.ReadModel.Issues.Models;

namespace TaskManager.Infrastructure.PushNotifications.AttachmentsUploadQueue;

public interface IAttachmentsUploadQueueNotifications
{
    Task AttachmentUploaded(Attachment attachment);
}
