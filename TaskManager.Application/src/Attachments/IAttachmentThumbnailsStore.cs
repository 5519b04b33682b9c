/*
 * Declares thumbnail storage by name: existence check, full path lookup, read stream and removal.
 */
using System.IO;
namespace TaskManager.Application.Attachments;
public interface IAttachmentThumbnailsStore
{
  bool Exists(string fileName);
  string GetFullPath(string thumbnailName);
  Stream OpenRead(string thumbnailName);
  void RemoveThumbnail(string attachmentFileName);
}
