/*
 * Records that an issue's notification stream was locked, with the user who locked it and the
 * non-nullable lock applied. It has a single payload constructor and no overload that copies
 * common properties from a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsLockedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> LockedBy { get; private set; }
    public ProjectIssueLock Lock { get; private set; }

    protected IssueNotificationsLockedV1()
    {
    }

    public IssueNotificationsLockedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> lockedBy,
        ProjectIssueLock projectIssueLock
    )
    {
        Id = id;
        IssueId = issueId;
        LockedBy = lockedBy;
        Lock = projectIssueLock;
    }
}
