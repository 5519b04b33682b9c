/*
 * Issue event stating that the file of one attachment, named by its numeric id, has been stored;
 * unlike a removal, it names no editor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.AttachmentMarkedUploaded;

/// <summary>
/// Marks that the attachment's file has been stored.
/// </summary>
public class AttachmentMarkedUploadedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public long AttachmentId { get; protected set; }

    protected AttachmentMarkedUploadedV1() { }

    public AttachmentMarkedUploadedV1(Id<Issue> issueId, long attachmentId)
    {
        IssueId = issueId;
        AttachmentId = attachmentId;
    }
}
