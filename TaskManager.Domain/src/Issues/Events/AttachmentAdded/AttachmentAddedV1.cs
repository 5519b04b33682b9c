/*
 * Older stored shape of the attachment-added event, without the extension, size and upload flag
 * that V2 adds. Its only constructor is protected and parameterless and its setters are protected,
 * so instances come from reading stored events rather than from new code.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.AttachmentAdded;

/// <summary>
/// Kept only to read stored streams; it is upcast to AttachmentAddedV2.
/// </summary>
[Obsolete("Use AttachmentAddedV2")]
public class AttachmentAddedV1 : DomainEvent
{
    public Id<User> AuthorUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueOwnerId { get; protected set; }
    public long AttachmentId { get; protected set; }
    public string Name { get; protected set; } = default!;
    public bool ThumbnailAvailable { get; protected set; }

    protected AttachmentAddedV1() { }
}
