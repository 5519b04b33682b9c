/*
 * Records that the project lock on an issue's notification stream was swapped for another lock. It
 * names the user who replaced it and keeps both the previous and the current lock. Both locks are
 * non-nullable, so each side of the swap must be a real lock value.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsLockReplacedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> ReplacedBy { get; private set; }
    public ProjectIssueLock PreviousLock { get; private set; }
    public ProjectIssueLock CurrentLock { get; private set; }

    protected IssueNotificationsLockReplacedV1()
    {
    }

    public IssueNotificationsLockReplacedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> replacedBy,
        ProjectIssueLock previousLock,
        ProjectIssueLock currentLock)
    {
        Id = id;
        IssueId = issueId;
        ReplacedBy = replacedBy;
        PreviousLock = previousLock;
        CurrentLock = currentLock;
    }
}
