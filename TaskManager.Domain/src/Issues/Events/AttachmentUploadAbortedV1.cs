using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

/// <summary>
/// Blocks an attachment id whose upload was aborted, so it can never be added to the issue.
/// </summary>
public class AttachmentUploadAbortedV1 : DomainEvent
{
    public Id<User> EditorUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public long AttachmentId { get; protected set; }

    protected AttachmentUploadAbortedV1() { }

    public AttachmentUploadAbortedV1(Id<User> editorUserId, Id<Issue> issueId, long attachmentId)
    {
        EditorUserId = editorUserId;
        IssueId = issueId;
        AttachmentId = attachmentId;
    }
}
