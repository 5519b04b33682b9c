/*
 * Root of attachment storage on disk. Attachment files sit directly in the given directory. The
 * constructor also builds thumbnail, recording, temp and upload stores in fixed subfolders beneath
 * it. Names are cut down to their file-name part before joining. Removing an attachment first
 * clears its temp file and thumbnails, then deletes the main file if present, so the sub-stores
 * are cleaned even when the main file is already gone.
 */
using System.IO;

namespace TaskManager.Application.Attachments
{
    public class FileSystemAttachmentsStore : IAttachmentsStore
    {
        private readonly string _path;

        public IAttachmentThumbnailsStore Thumbnails { get; }

        public IRecordingsStore Recordings { get; }

        public IAttachmentTempFilesStore TempFilesStore { get; }

        public IAttachmentsUploadStore UploadStore { get; }

        public bool Exists(string attachmentFileName)
        {
            return File.Exists(GetFullPath(attachmentFileName));
        }

        public string GetFullPath(string attachmentFileName)
        {
            return Path.Combine(_path, Path.GetFileName(attachmentFileName));
        }

        public Stream OpenRead(string attachmentFileName)
        {
            var path = GetFullPath(attachmentFileName);

            // Returns null rather than throwing when the file is missing, so callers must check
            // the result before reading.
            return !File.Exists(path) ? null : File.OpenRead(path);
        }

        public void RemoveAttachment(string attachmentFileName)
        {
            TempFilesStore.RemoveTempFile(attachmentFileName);
            Thumbnails.RemoveThumbnail(attachmentFileName);
            var path = GetFullPath(attachmentFileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public FileSystemAttachmentsStore(string path)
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
            // The subfolder names are fixed here, and each sub-store creates its own folder when
            // it is constructed.
            Thumbnails = new FileSystemAttachmentThumbnailsStore(Path.Combine(_path, "thumbnails"));
            Recordings = new FileSystemRecordingsStore(Path.Combine(_path, "recordings"));
            TempFilesStore = new FileSystemAttachmentTempFilesStore(Path.Combine(_path, "temp"));
            UploadStore = new FileSystemAttachmentsUploadStore(Path.Combine(_path, "upload"));
        }
    }
}
