namespace TaskManager.Common.Attachments;

/// <summary>
/// Gives access to an issue attachment's file, wherever it is stored.
/// </summary>
public interface IAttachmentsProxy
{
    Task<string> GetAttachmentFileOpenPath(string issueCreatorId, string issueId, long attachmentId, string attachmentName, CancellationToken cancellationToken = default);

    Task SaveAttachmentFile(string issueCreatorId, string issueId, long attachmentId, string attachmentName, string destinationPath, CancellationToken cancellationToken = default);

    Task<string> GetStorageUrl(string issueCreatorId, string issueId, long attachmentId, string attachmentName);
}
