/*
 * Declares the main attachment file store, addressed by attachment file name, and exposes the
 * thumbnail, recording, temp-file and upload sub-stores through its properties.
 */
using System.IO;
namespace TaskManager.Application.Attachments;
public interface IAttachmentsStore
{
  IAttachmentThumbnailsStore Thumbnails { get; }
  IRecordingsStore Recordings { get; }
  IAttachmentTempFilesStore TempFilesStore { get; }
  IAttachmentsUploadStore UploadStore { get; }
  bool Exists(string attachmentFileName);
  string GetFullPath(string attachmentFileName);
  Stream OpenRead(string attachmentFileName);
  void RemoveAttachment(string attachmentFileName);
}
