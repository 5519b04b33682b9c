/*
 * Stores recordings as files named by attachment id in one directory, which the constructor
 * creates if missing while ignoring errors. Reading returns null for a missing file and removal
 * does nothing for one, so callers need not check existence first.
 */
using System.IO;

namespace TaskManager.Application.Attachments
{
    public class FileSystemRecordingsStore : IRecordingsStore
    {
        private readonly string _path;
        
        public FileSystemRecordingsStore(string path)
        {
            _path = path;

            if (!Directory.Exists(_path))
            {
                try
                {
                    Directory.CreateDirectory(_path);
                }
#pragma warning disable S108
                catch
                {
                }
#pragma warning restore S108
            }
        }
        
        public bool Exists(long attachmentId)
        {
            return File.Exists(GetFullPath(attachmentId));
        }

        public string GetFullPath(long attachmentId)
        {
            // The id's decimal text is the whole file name, and GetFileName leaves it unchanged.
            return Path.Combine(_path, Path.GetFileName(attachmentId.ToString()));
        }

        public Stream OpenRead(long attachmentId)
        {
            var path = GetFullPath(attachmentId);

            return !File.Exists(path) ? null : File.OpenRead(path);
        }

        public void Remove(long attachmentId)
        {
            var path = GetFullPath(attachmentId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
