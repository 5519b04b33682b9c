/*
 * Builds recording URLs for comments and descriptions from attachment, creator and issue ids. Only
 * the temporary description URL also takes a TimeToken.
 */
using TaskManager.Common.TimeTokens;

namespace TaskManager.ReadModel.Issues;

public interface ICreateIssueRecordingUrl
{
    string CreateCommentRecordingUrl(string attachmentId, string commentId, string issueCreatorId, string issueId);
    string CreateDescriptionRecordingUrl(string attachmentId, string issueCreatorId, string issueId);
    string CreateDescriptionRecordingTemporaryUrl(string attachmentId, string issueCreatorId, string issueId, TimeToken token);
}
