/*
 * Keeps thumbnail files in one directory, which the constructor creates if missing and ignores any
 * failure in doing so. Every lookup cuts the given name down to its file-name part before joining
 * it to the directory, so any directory parts in the argument are dropped. Removal deletes every
 * file whose name begins with the attachment file name and an underscore.
 */
using System.IO;

namespace TaskManager.Application.Attachments
{
    public class FileSystemAttachmentThumbnailsStore : IAttachmentThumbnailsStore
    {
        private readonly string _path;

        public FileSystemAttachmentThumbnailsStore(string path)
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

        public bool Exists(string fileName)
        {
            return File.Exists(GetFullPath(fileName));
        }

        public string GetFullPath(string thumbnailName)
        {
            return Path.Combine(_path, Path.GetFileName(thumbnailName));
        }

        public Stream OpenRead(string thumbnailName)
        {
            return File.OpenRead(GetFullPath(thumbnailName));
        }

        public void RemoveThumbnail(string attachmentFileName)
        {
            // Returning early matters because enumerating a missing directory throws, and the
            // constructor may have failed to create it.
            if (!Directory.Exists(_path))
            {
                return;
            }
            // For attachment "a.png" the pattern is "a.png_*", which matches "a.png_small" but not
            // "a.png" itself.
            var filesToDelete = Directory.EnumerateFiles(_path, Path.GetFileName(attachmentFileName) + "_*");
            foreach (var file in filesToDelete)
            {
                File.Delete(file);
            }
        }
    }
}
