/*
 * Event payload naming the editor and the issue whose recording description was removed; the
 * constructor takes the editor first, then the issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class RecordingDescriptionRemovedV1 : DomainEvent
{
    public Id<User> EditorId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public RecordingDescriptionRemovedV1()
    {
    }

    public RecordingDescriptionRemovedV1(Id<User> editorId, Id<Issue> issueId)
    {
        EditorId = editorId;
        IssueId = issueId;
    }
}
