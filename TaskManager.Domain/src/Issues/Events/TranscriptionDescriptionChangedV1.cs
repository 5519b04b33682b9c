/*
 * Event payload for a transcription description change, holding the issue, the collaborator and
 * non-nullable transcription content, passed to the constructor as issue, collaborator, content.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class TranscriptionDescriptionChangedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; } = default!;
    public TranscriptionContent Content { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public TranscriptionDescriptionChangedV1()
    {
    }

    public TranscriptionDescriptionChangedV1(Id<Issue> issueId, Id<User> collaboratorId, TranscriptionContent content)
    {
        CollaboratorId = collaboratorId;
        Content = content;
        IssueId = issueId;
    }
}
