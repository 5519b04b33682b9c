/*
 * Declares temporary file handling per attachment, addressed by a string attachment id plus a file
 * name.
 */
namespace TaskManager.Application.Attachments;
public interface IAttachmentTempFilesStore
{
  bool Exists(string attachmentId, string name);
  void CreateDirectory(string attachmentId);
  string GetTempFilePath(string attachmentId, string name);
  void RemoveTempFile(string attachmentId);
}
