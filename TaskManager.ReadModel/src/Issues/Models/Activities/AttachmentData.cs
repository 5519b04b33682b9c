/*
 * Attachment description whose nested thumbnail record carries its own URL and availability flag.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class AttachmentData
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public ThumbnailData? Thumbnail { get; set; }
    public bool IsUnavailable { get; set; }

    /// <summary>
    /// Separate from the attachment's IsUnavailable flag.
    /// </summary>
    public class ThumbnailData
    {
        public string? Url { get; set; }
        public bool IsAvailable { get; set; }
    }
}
