/*
 * An obsolete event that records a collaborator id, a plain-string description and an issue id. It
 * has only a protected parameterless constructor, so its properties keep their defaults unless a
 * subclass or reflection sets them.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.DescriptionChanged;

[Obsolete("Use TextDescriptionChangedV1")]
public class DescriptionChangedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; }
    public string Description { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected DescriptionChangedV1() { }
}
