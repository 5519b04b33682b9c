/*
 * Request with a new attachment's file name, plus a companion type pairing an attachment id with
 * an upload URL.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class CreateAttachmentIntent
{
    public string? FileName { get; set; }
}

public class AttachmentIntent
{
    public string? AttachmentId { get; set; }
    public string? UploadUrl { get; set; }
}
