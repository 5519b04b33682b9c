/*
 * Builds upload-intent data for attaching a file with the given name to one issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Attachments
{
    public interface IBuildAttachmentUrl
    {
        AttachmentUploadIntentData BuildUploadIntentForIssue(Id<Issue> issueId, string fileName);
    }
}
