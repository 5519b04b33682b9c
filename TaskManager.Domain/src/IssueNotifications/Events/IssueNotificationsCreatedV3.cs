/*
 * Domain event recording the creation of an issue's notification stream. It holds the stream id,
 * issue, owner and optional project lock, and it implements IInitializeStream. Unlike the V2 event
 * it has no management mode.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsCreatedV3 : DomainEvent, IInitializeStream
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }
    public ProjectIssueLock? Lock { get; private set; }

    protected IssueNotificationsCreatedV3()
    {
    }

    public IssueNotificationsCreatedV3(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> ownerUserId,
        ProjectIssueLock? projectIssueLock,
        IDomainEvent sourceEvent
    ) : this(id, issueId, ownerUserId, projectIssueLock)
    {
        // Called only after the chained constructor has assigned the payload, so the copied common
        // properties sit alongside it.
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Overload that sets only the payload, for callers with no source event to copy from.
    /// </summary>
    public IssueNotificationsCreatedV3(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> ownerUserId,
        ProjectIssueLock? projectIssueLock)
    {
        Id = id;
        IssueId = issueId;
        OwnerUserId = ownerUserId;
        Lock = projectIssueLock;
    }
}
