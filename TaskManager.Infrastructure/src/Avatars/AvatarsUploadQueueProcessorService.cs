/*
 * Handles at most one queued avatar upload per Process call. It takes the next item for the user,
 * opens its temp file, crops it to a square JPEG and uploads it. On success it deletes the temp
 * file and the queue row, then sends a command that sets the avatar path for either the workgroup
 * or the user. If the temp file is missing, or the image format is unsupported, the item is
 * dropped. After cancellation, a null path or an exception from the upload, the item stays queued
 * and is tried again on a later call.
 */
using System.Threading;
using Microsoft.Extensions.Logging;
using TaskManager.Application.Users;
using TaskManager.Application.Users.Avatars;
using TaskManager.Application.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Images;

namespace TaskManager.Infrastructure.Avatars
{
    public class AvatarsUploadQueueProcessorService : IProcessAvatarsUploadQueue
    {
        readonly IUploadAvatarsQueue _avatarsQueue;
        readonly IDispatchCommand _commands;
        readonly IAvatarsUploadStore _avatarsUploadStore;
        readonly IUploadAvatar _uploadAvatar;
        readonly ICropAvatarImage _cropAvatarImage;

        readonly ILogger _logger;

        public AvatarsUploadQueueProcessorService(
            IUploadAvatarsQueue avatarsQueue,
            IDispatchCommand commands,
            IAvatarsUploadStore avatarsUploadStore,
            IUploadAvatar uploadAvatar,
            ICropAvatarImage cropAvatarImage,
            ILoggerFactory loggerFactory)
        {
            _avatarsQueue = avatarsQueue;
            _commands = commands;
            _avatarsUploadStore = avatarsUploadStore;
            _uploadAvatar = uploadAvatar;
            _cropAvatarImage = cropAvatarImage;

            _logger = loggerFactory.CreateLogger(typeof(AvatarsUploadQueueProcessorService).Name);
        }

        public void Process(CancellationToken token)
        {
            _logger.LogTrace("Processing avatars upload queue");

            // Returns the queue entry with the lowest Id for this profile's user, or null when
            // that user has nothing queued.
            var queueItem = _avatarsQueue.FetchNext();

            if (queueItem is null)
            {
                _logger.LogTrace("Empty queue, finishing");

                return;
            }

            _logger.LogTrace("Got {fileName} file to upload with id {queueItemId}", queueItem.FileName, queueItem.Id);

            var sourceAvatarStream = _avatarsUploadStore.OpenRead(queueItem.FileName);

            if (sourceAvatarStream is null)
            {
                _logger.LogWarning("Could not open file stream for queue item {queueItemId}", queueItem.Id);

                // Nothing was opened, so there is no temp file to delete and only the row is
                // removed.
                _avatarsQueue.Remove(queueItem);

                return;
            }

            string avatarPath = null;

            try
            {
                using (sourceAvatarStream)
                using (var preparedAvatarStream = _cropAvatarImage.Crop(sourceAvatarStream))
                {
                    // Cancellation is checked after cropping and before the network call.
                    // Returning here leaves the item queued for the next run.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    _logger.LogTrace("Uploading file for queue item {queueItemId}", queueItem.Id);

                    // .Result blocks until the upload finishes. An upload failure arrives wrapped
                    // in an AggregateException, which the catch below does not handle, so it
                    // propagates to the caller with the item still queued.
                    avatarPath = _uploadAvatar.Upload(queueItem.UserId, preparedAvatarStream, token)
                        .Result;
                }
            }
            catch (UnsupportedImageFormatException exc)
            {
                _logger.LogError(exc, "Uploaded file format is not supported {queueItemId}", queueItem.Id);

                // avatarPath stays null after this, so execution falls through to the failure log
                // and return below.
                RemoveItemFromQueue(queueItem);
            }

            // Null here means either an unsupported format (already removed) or an upload that
            // returned no path (kept for retry).
            if (avatarPath is null)
            {
                _logger.LogWarning("Upload failed for item {queueItemId}", queueItem.Id);

                return;
            }

            // The item is removed before the command is sent, so a later failure in sending does
            // not cause a second upload.
            RemoveItemFromQueue(queueItem);

            // A workgroup id means the avatar belongs to that workgroup, and the uploader is
            // recorded as the editor.
            if (queueItem.WorkgroupId is not null)
            {
                _logger.LogTrace("Sending SetWorkgroupAvatarPath command {Id}", queueItem.Id);

                // The returned task is not awaited, so Process returns without waiting for the
                // command to complete.
                _commands.SendAsync(new SetWorkgroupAvatarPath()
                {
                    WorkgroupId = queueItem.WorkgroupId, EditorUserId = queueItem.UserId, AvatarPath = avatarPath
                });
            }
            else
            {
                _logger.LogTrace("Sending SetUserAvatarPath command {Id}", queueItem.Id);

                _commands.SendAsync(new SetUserAvatarPath()
                {
                    UserId = queueItem.UserId, AvatarPath = avatarPath
                });
            }
        }

        /// <summary>
        /// Deletes the temp file first and the row second. Delete ignores a missing file, so the
        /// row is still removed if the file is already gone.
        /// </summary>
        void RemoveItemFromQueue(AvatarUploadQueueItem queueItem)
        {
            _logger.LogTrace("Deleting temp file for queue item {queueItemId}", queueItem.Id);

            _avatarsUploadStore.Delete(queueItem.FileName);

            _logger.LogTrace("Removing queue item {queueItemId}", queueItem.Id);

            _avatarsQueue.Remove(queueItem);
        }
    }
}
