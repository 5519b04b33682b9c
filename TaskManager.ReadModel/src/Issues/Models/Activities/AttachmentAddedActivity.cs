/*
 * Activity for an attachment added to an issue, keeping flat attachment fields alongside an
 * optional nested AttachmentData.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class AttachmentAddedActivity : IssueActivity
{
    public string? AttachmentId { get; set; }
    public string? Name { get; set; }
    public bool ThumbnailAvailable { get; set; }
    public bool IsUnavailable { get; set; }

    public AttachmentData? Attachment { get; set; }
}
