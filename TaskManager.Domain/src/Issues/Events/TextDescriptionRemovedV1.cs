/*
 * Event payload naming the issue and collaborator of a text description removal. The second
 * constructor sets both values through the first one, then passes the given domain event to the
 * inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class TextDescriptionRemovedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public TextDescriptionRemovedV1()
    {
    }

    public TextDescriptionRemovedV1(Id<Issue> issueId, Id<User> collaboratorId)
    {
        CollaboratorId = collaboratorId;
        IssueId = issueId;
    }

    public TextDescriptionRemovedV1(Id<Issue> issueId, Id<User> collaboratorId, IDomainEvent domainEvent)
        : this(issueId, collaboratorId)
    {
        CloneCommonProperties(domainEvent);
    }
}
