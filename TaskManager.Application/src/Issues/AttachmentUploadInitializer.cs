/*
 * Prepares a local file for attachment upload and queues it. Initialize validates the name length
 * and the file size, then copies the file into the profile's attachments store under the
 * attachment id. It generates thumbnails for each allowed size and copies the stored original into
 * the upload store. Finally it adds a queue item carrying the measured size, the extension taken
 * from the name, and whether any thumbnail was produced. Existence checks skip copies already in
 * place, so a repeated attachment id reuses the files already stored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TaskManager.Application.Attachments;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.AttachmentsUploadQueue;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Issues;

public class AttachmentUploadInitializer : IInitializeAttachmentUpload
{
    private const int AttachmentNameMaxLength = 2000;
    /// <summary>
    /// 200 MiB, that is 209,715,200 bytes; it is compared with the source file's length.
    /// </summary>
    private const int AttachmentMaxSize = 200 * 1024 * 1024;

    private readonly IAttachmentsUploadQueueRepository _uploadQueue;
    private readonly UserProfile _userProfile;
    private readonly IThumbnailGeneratorService _thumbnailGeneratorService;
    private readonly IProvideAllowedThumbnailSize _allowedThumbnailSizes;

    public AttachmentUploadInitializer(IAttachmentsUploadQueueRepository uploadQueue, UserProfile userProfile,
        IThumbnailGeneratorService thumbnailGeneratorService, IProvideAllowedThumbnailSize allowedThumbnailSizes)
    {
        _uploadQueue = uploadQueue;
        _userProfile = userProfile;
        _thumbnailGeneratorService = thumbnailGeneratorService;
        _allowedThumbnailSizes = allowedThumbnailSizes;
    }
    
    public Task<AttachmentsUploadQueueItem> Initialize(Id<User> issueCreatorId, Id<Issue> issueId, long attachmentId, Id<User> uploaderId, string name, string filePath)
    {
        // Null or empty names skip this check, while a name of 2001 characters throws.
        if (!string.IsNullOrEmpty(name) && name.Length > AttachmentNameMaxLength)
        {
            throw new AttachmentNameLengthException();
        }

        var store = _userProfile.GetAttachmentsStore();

        var thumbnailAvailable = false;
        
        // The attachment id alone is the stored file name; for example, id 42 is stored as "42".
        var originalFileName = attachmentId.ToString();
        var originalFilePath = store.GetFullPath(originalFileName);
        
        // The stream is opened only to read its length and is closed before any copying.
        using (var fileStream = File.OpenRead(filePath))
        {
            if (fileStream.Length > AttachmentMaxSize)
            {
                throw new AttachmentSizeException();
            }
        }
        
        if (!store.Exists(originalFileName))
        {
            File.Copy(filePath, originalFilePath);
        }
        
        foreach (var size in _allowedThumbnailSizes.AllowedSizes)
        {
            // For example, attachment 42 with a 64x64 size gives the thumbnail name "42_64x64".
            var thumbnailName = $"{originalFileName}_{size.Width}x{size.Height}";
            
            // One successful size is enough to mark a thumbnail as available, and later failed
            // sizes do not reset the flag.
            if (_thumbnailGeneratorService.GenerateThumbnail(originalFilePath, store.Thumbnails.GetFullPath(thumbnailName), size))
            {
                thumbnailAvailable = true;    
            }
        }

        if (!store.UploadStore.Exists(attachmentId))
        {
            var uploadFilePath = store.UploadStore.GetFullPath(attachmentId);
            File.Copy(originalFilePath, uploadFilePath);
        }

        // The recorded size is read from the upload-store copy, not from the source file.
        var fileSize = store.UploadStore.GetFileSize(attachmentId);

        // For example, "report.pdf" gives "pdf", and a name without an extension gives an empty
        // string.
        var extension = Path.GetExtension(name).TrimStart('.');

        var queueItem = new AttachmentsUploadQueueItem(issueId, issueCreatorId, attachmentId, uploaderId, name, extension, fileSize, thumbnailAvailable);
        _uploadQueue.AddItem(queueItem);
        // All the work runs synchronously, and the result is wrapped in an already completed task.
        return Task.FromResult(queueItem);
    }
}
