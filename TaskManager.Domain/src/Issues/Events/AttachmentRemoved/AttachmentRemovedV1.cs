/*
 * Issue event recording which editor removed one attachment, named by its numeric id. The public
 * constructor fills all three fields; the protected one leaves them at their defaults.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.AttachmentRemoved;

/// <summary>
/// Removes an attachment from the issue.
/// </summary>
public class AttachmentRemovedV1 : DomainEvent
{
    public Id<User> EditorUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public long AttachmentId { get; protected set; }

    protected AttachmentRemovedV1() { }

    public AttachmentRemovedV1(Id<User> editorUserId, Id<Issue> issueId, long attachmentId)
    {
        EditorUserId = editorUserId;
        IssueId = issueId;
        AttachmentId = attachmentId;
    }
}
