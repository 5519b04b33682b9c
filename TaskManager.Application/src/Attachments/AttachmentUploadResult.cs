/*
 * Holds a single settable flag telling whether a thumbnail is available.
 */
namespace TaskManager.Application.Attachments
{
    public class AttachmentUploadResult
    {
        public bool ThumbnailAvailable { get; set; }
    }
}
