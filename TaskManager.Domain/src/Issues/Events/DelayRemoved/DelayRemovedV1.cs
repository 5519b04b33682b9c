/*
 * Event clearing an issue's delay and naming the collaborator who cleared it. As
 * IChangeIssueNotifications it exposes its issue through GetIssueId, which returns IssueId.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.DelayRemoved;

/// <summary>
/// Removes the issue's delay.
/// </summary>
public class DelayRemovedV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }

    protected DelayRemovedV1() { }

    public DelayRemovedV1(Id<Issue> issueId, Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
