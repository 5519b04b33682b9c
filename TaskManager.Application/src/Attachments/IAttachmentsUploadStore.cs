/*
 * Declares storage for uploaded attachment files keyed by numeric attachment id; GetFileSize
 * returns a nullable size.
 */
using System.IO;
namespace TaskManager.Application.Attachments;
public interface IAttachmentsUploadStore
{
  bool Exists(long attachmentId);
  string GetFullPath(long attachmentId);
  Stream OpenRead(long attachmentId);
  void RemoveAttachment(long attachmentId);
  long? GetFileSize(long attachmentId);
}
