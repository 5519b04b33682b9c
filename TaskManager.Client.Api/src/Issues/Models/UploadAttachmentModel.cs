namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// A client-side path that is not validated here.
/// </summary>
public class UploadAttachmentModel
{
    /// <summary>
    /// Source path of the file to upload.
    /// </summary>
    public string? SourcePath { get; set; }
}
