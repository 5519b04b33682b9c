/*
 * Immutable pair of an attachment id and the URL for uploading it.
 */
namespace TaskManager.Client.Api.Attachments;

public record AttachmentUploadIntentData(string AttachmentId, string UploadUrl);
