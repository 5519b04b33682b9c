/*
 * Manages an on-disk temp area: a root folder given at construction, with one subfolder per
 * attachment id holding named files. Every path goes through BuildDirectoryPath or BuildFilePath,
 * where EnsureWithin throws ArgumentException unless the result lies under the root or under the
 * attachment folder. GetTempFilePath only builds a path, so CreateDirectory must run before a file
 * is written there.
 */
using System;
using System.IO;

namespace TaskManager.Application.Attachments
{
    /// <summary>
    /// Keeps per-attachment temp folders, one directory per attachment id.
    /// </summary>
    public class FileSystemAttachmentTempFilesStore : IAttachmentTempFilesStore
    {
        private readonly string _path;

        public FileSystemAttachmentTempFilesStore(string path)
        {
            _path = path;

            // Creation errors are swallowed, so construction succeeds even when the root cannot be
            // made.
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

        public bool Exists(string attachmentId, string name)
        {
            var path = BuildFilePath(attachmentId, name);

            // File.Exists is false for a directory, so only a file of that name counts.
            if (!File.Exists(path))
            {
                return false;

            }
            return true;
        }

        public void CreateDirectory(string attachmentId)
        {
            var path = BuildDirectoryPath(attachmentId);

            if (!Directory.Exists(path))
            {
                // An existing folder is left untouched, and creation errors are ignored as in the
                // constructor.
                try
                {
                    Directory.CreateDirectory(path);
                }
#pragma warning disable S108
                catch
                {
                }
#pragma warning restore S108
            }
        }

        public string GetTempFilePath(string attachmentId, string name)
        {
            return BuildFilePath(attachmentId, name);
        }

        /// <summary>
        /// Deletes the whole folder recursively, including every temp file for that attachment.
        /// </summary>
        public void RemoveTempFile(string attachmentId)
        {
            var directoryPath = BuildDirectoryPath(attachmentId);
            // A missing folder makes this a no-op.
            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        }

        private string BuildDirectoryPath(string attachmentId)
        {
            // The id is not passed through GetFileName; a path that leaves the temp folder is refused.
            return EnsureWithin(_path, Path.Combine(_path, attachmentId));
        }

        private string BuildFilePath(string attachmentId, string name)
        {
            var directoryPath = BuildDirectoryPath(attachmentId);
            return EnsureWithin(directoryPath, Path.Combine(directoryPath, name));
        }

        private static string EnsureWithin(string parent, string path)
        {
            // The trailing separator keeps siblings out: for a parent of /tmp/store the root is
            // /tmp/store/, so /tmp/store2/a fails the check.
            var root = Path.GetFullPath(parent).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison is ordinal and case-sensitive, and a path equal to the parent itself
            // also fails, since it lacks the trailing separator.
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
            {
                throw new ArgumentException("Path is outside the temp folder.");
            }

            // The combined path is returned as built, not in its full form.
            return path;
        }
    }
}
