/*
 * Keeps uploaded files in one directory, each named by the decimal text of its attachment id. The
 * constructor creates the directory if missing and ignores any failure. The existence check, read,
 * delete and size lookup all resolve the same path through GetFullPath.
 */
using System;
using System.IO;

namespace TaskManager.Application.Attachments
{
    public class FileSystemAttachmentsUploadStore : IAttachmentsUploadStore
    {
        private readonly string _path;

        public bool Exists(long attachmentId)
        {
            return File.Exists(GetFullPath(attachmentId));
        }

        public string GetFullPath(long attachmentId)
        {
            // Id 42 maps to "<dir>/42" and id -7 maps to "<dir>/-7", since a number's text holds
            // no separators.
            return Path.Combine(_path, Path.GetFileName(attachmentId.ToString()));
        }

        public Stream OpenRead(long attachmentId)
        {
            // Unlike the attachments store, this throws when the file is absent instead of
            // returning null.
            return File.OpenRead(GetFullPath(attachmentId));
        }

        public void RemoveAttachment(long attachmentId)
        {
            var attachmentPath = GetFullPath(attachmentId);
            if (File.Exists(attachmentPath))
            {
                File.Delete(attachmentPath);
            }
        }

        public long? GetFileSize(long attachmentId)
        {
            // Stays null when the file is missing or unreadable, because any exception from
            // reading the length is swallowed.
            long? size = null;
            try
            {
                size = new FileInfo(GetFullPath(attachmentId)).Length;
            }
            catch (Exception)
            {
                // ignore
            }
            return size;
        }

        public FileSystemAttachmentsUploadStore(string path)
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
    }
}
