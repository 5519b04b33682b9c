/*
 * Domain event holding an issue id and a user id, set by its public constructor and marked
 * obsolete with no replacement named.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.UserRemovedFromIssueCollaborators;

[Obsolete]
public class UserRemovedFromIssueCollaboratorsV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> UserId { get; protected set; }

    public UserRemovedFromIssueCollaboratorsV1(Id<Issue> issueId, Id<User> userId)
    {
        IssueId = issueId;
        UserId = userId;
    }

    /// <summary>
    /// Parameterless form for subclasses or reflection.
    /// </summary>
    protected UserRemovedFromIssueCollaboratorsV1()
    {
    }
}
