namespace TaskManager.Client.Api.Issues.Models;

public class SaveAttachmentAsModel
{
    /// <summary>
    /// Destination path where the attachment should be saved.
    /// </summary>
    public string? DestinationPath { get; set; }
}
