/*
 * Declares recording file storage keyed by numeric attachment id: existence, path, read stream and
 * removal.
 */
using System.IO;
namespace TaskManager.Application.Attachments;
public interface IRecordingsStore
{
  bool Exists(long attachmentId);
  string GetFullPath(long attachmentId);
  Stream OpenRead(long attachmentId);
  void Remove(long attachmentId);
}
