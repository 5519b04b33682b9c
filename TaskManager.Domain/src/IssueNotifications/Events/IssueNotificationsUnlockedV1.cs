/*
 * Records that an issue's notification stream was unlocked. It names the user who did so and keeps
 * the non-nullable lock that was removed, so the event identifies which lock ended.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsUnlockedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> UnlockedBy { get; private set; }
    public ProjectIssueLock Lock { get; private set; }

    protected IssueNotificationsUnlockedV1()
    {
    }

    public IssueNotificationsUnlockedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> unlockedBy,
        ProjectIssueLock projectLock
    )
    {
        Id = id;
        IssueId = issueId;
        UnlockedBy = unlockedBy;
        Lock = projectLock;
    }
}
