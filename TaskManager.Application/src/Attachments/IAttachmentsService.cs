/*
 * Declares the attachment operations callers use: uploading a file from a local path, downloading
 * an attachment, its recording or a sized thumbnail to a destination path, and duplicating
 * attachments between issues. Each upload and download call names the attachment by a numeric id
 * plus the issue creator and issue ids as strings.
 */
using TaskManager.Common;
using TaskManager.Common.TimeTokens;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Attachments;
public interface IAttachmentsService
{
  AttachmentUploadResult Upload(
    long attachmentId,
    string issueCreatorId,
    string issueId,
    string sourcePath,
    CancellationToken cancellationToken = default);
  Task DownloadAsync(
    long attachmentId,
    string issueCreatorId,
    string issueId,
    string destinationPath,
    CancellationToken cancellationToken);
  Task DownloadRecordingAsync(
    long attachmentId,
    string issueCreatorId,
    string issueId,
    string destinationPath,
    CancellationToken cancellationToken);
  /// <summary>
  /// Both members are required, so an object initializer must set the issue id and its owner.
  /// </summary>
  public class IssueData
  {
    public required Id<Issue> Id { get; set; }
    public required Id<User> OwnerId { get; set; }
  }
  /// <summary>
  /// Overload of the recording download that also takes a TimeToken.
  /// </summary>
  Task DownloadRecordingAsync(
    long attachmentId,
    string issueCreatorId,
    string issueId,
    TimeToken token,
    string destinationPath,
    CancellationToken cancellationToken);
  Task DownloadThumbnailAsync(
    long attachmentId,
    string issueCreatorId,
    string issueId,
    string size,
    string destinationPath,
    CancellationToken cancellationToken);
  /// <summary>
  /// Unlike the duplication service, this variant also takes the acting user's profile.
  /// </summary>
  Task DuplicateAttachments(
    UserProfile userProfile,
    IssueData sourceIssue,
    IssueData newIssue,
    Dictionary<string, string> attachmentsMap,
    CancellationToken cancellationToken);
}
