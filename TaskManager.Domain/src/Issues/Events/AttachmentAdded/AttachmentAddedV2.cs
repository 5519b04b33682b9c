/*
 * Current shape of the attachment-added event: who added which attachment, by numeric id, to which
 * issue and owner, with its name, optional extension and size, thumbnail availability and upload
 * flag. The first public constructor builds a fresh event; the second chains to it and then takes
 * the common event properties from a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.AttachmentAdded;

/// <summary>
/// Adds an attachment to the issue; Uploaded tells whether its file is already stored.
/// </summary>
public class AttachmentAddedV2 : DomainEvent
{
    public Id<User> AuthorUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueOwnerId { get; protected set; }
    public long AttachmentId { get; protected set; }
    public string Name { get; protected set; } = default!;
    /// <summary>
    /// Extension and Size are nullable, so an event can be built without either value.
    /// </summary>
    public string? Extension { get; protected set; }
    public long? Size { get; protected set; }
    public bool ThumbnailAvailable { get; protected set; }
    public bool Uploaded { get; protected set; }

    /// <summary>
    /// Lets a reader create the event empty and fill it through the protected setters.
    /// </summary>
    protected AttachmentAddedV2() { }

    public AttachmentAddedV2(Id<User> authorUserId, Id<Issue> issueId, Id<User> issueOwnerId, long attachmentId, string name,
        string? extension, long? size, bool thumbnailAvailable, bool uploaded)
    {
        AuthorUserId = authorUserId;
        IssueId = issueId;
        IssueOwnerId = issueOwnerId;
        AttachmentId = attachmentId;
        Name = name;
        Extension = extension;
        Size = size;
        ThumbnailAvailable = thumbnailAvailable;
        Uploaded = uploaded;
    }

    /// <summary>
    /// Used when this event is built from another one; it keeps that event's id and time.
    /// </summary>
    public AttachmentAddedV2(Id<User> authorUserId, Id<Issue> issueId, Id<User> issueOwnerId, long attachmentId, string name,
        string? extension, long? size, bool thumbnailAvailable, bool uploaded, IDomainEvent sourceEvent)
        : this(authorUserId, issueId, issueOwnerId, attachmentId, name, extension, size, thumbnailAvailable, uploaded)
    {
        // Runs after the chained constructor has set every attachment field, so this copy is the
        // last step.
        CloneCommonProperties(sourceEvent);
    }
}
