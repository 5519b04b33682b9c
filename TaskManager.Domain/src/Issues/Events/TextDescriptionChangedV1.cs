/*
 * Event payload for a text description change with the issue, collaborator and text content. The
 * second constructor sets the same three values through the first one and then hands the given
 * domain event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class TextDescriptionChangedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; } = default!;
    public TextContent Content { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    
    public TextDescriptionChangedV1()
    {
    }

    public TextDescriptionChangedV1(Id<Issue> issueId, Id<User> collaboratorId, TextContent content)
    {
        CollaboratorId = collaboratorId;
        Content = content;
        IssueId = issueId;
    }

    public TextDescriptionChangedV1(Id<Issue> issueId, Id<User> collaboratorId, TextContent content, IDomainEvent domainEvent)
        : this(issueId, collaboratorId, content)
    {
        CloneCommonProperties(domainEvent);
    }
}
