/*
 * Event payload naming the editor and the issue whose transcription description was removed; the
 * constructor takes the editor before the issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class TranscriptionDescriptionRemovedV1 : DomainEvent
{
    public Id<User> EditorId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public TranscriptionDescriptionRemovedV1()
    {
    }

    public TranscriptionDescriptionRemovedV1(Id<User> editorId, Id<Issue> issueId)
    {
        EditorId = editorId;
        IssueId = issueId;
    }
}
