/*
 * Event payload for a recording description change, holding the issue, its creator, the acting
 * collaborator and recording content that may be null. The constructor takes creator, issue,
 * collaborator, content in that order, unlike the property order, so positional arguments must
 * follow it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class RecordingDescriptionChangedV1 : DomainEvent
{
    public Id<User> IssueCreatorId { get; protected set; } = default!;
    public Id<User> CollaboratorId { get; protected set; } = default!;
    public RecordingContent? Content { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public RecordingDescriptionChangedV1()
    {
    }

    public RecordingDescriptionChangedV1(Id<User> issueCreatorId, Id<Issue> issueId, Id<User> collaboratorId, RecordingContent? content)
    {
        IssueCreatorId = issueCreatorId;
        CollaboratorId = collaboratorId;
        Content = content;
        IssueId = issueId;
    }
}
