namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents the description recording attachment identifier.
/// </summary>
public class DescriptionRecordingModel
{
    /// <summary>
    /// Gets or sets the attachment identifier of the recording attached to the description.
    /// </summary>
    public long AttachmentId { get; set; }
}
