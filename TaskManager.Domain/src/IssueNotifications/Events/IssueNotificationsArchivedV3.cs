/*
 * Current archive event that snapshots a notifications stream's state when it is archived: issue,
 * owner, project lock, disposed locks, notification counter, current and unseen notifications, and
 * processed change ids. Unlike V1 and V2 it has public constructors, so domain code can create it.
 * One of them also copies common event properties from the event that caused the archive. StreamId
 * ties the event to the aggregate's stream.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsArchivedV3 : DomainEvent, IArchiveStream
{
    public new Id<IssueNotifications> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public ProjectIssueLock? ProjectLock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public int RecentNotificationId { get; protected set; }
    public IReadOnlyCollection<IssueNotification> CurrentNotifications { get; protected set; }
    public IReadOnlyCollection<Id<IssueNotification>> NotSeenNotifications { get; protected set; }
    public IReadOnlyCollection<string> ProcessedIssueChanges { get; protected set; }
    /// <summary>
    /// Derived from Id on every read, so it always matches the archived aggregate.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    protected IssueNotificationsArchivedV3() { }

    /// <summary>
    /// Chains to the field-setting constructor first, so every snapshot field is assigned before
    /// the common properties are cloned from sourceEvent.
    /// </summary>
    public IssueNotificationsArchivedV3(Id<IssueNotifications> id, int version, Id<Issue> issueId, Id<User> ownerUserId, ProjectIssueLock? projectLock,
        IReadOnlyCollection<ProjectIssueLock> alreadyDisposedLocks, int recentNotificationId, IReadOnlyCollection<IssueNotification> currentNotifications,
        IReadOnlyCollection<Id<IssueNotification>> notSeenNotifications, IReadOnlyCollection<string> processedIssueChanges, IDomainEvent sourceEvent) :
        this(id, version, issueId, ownerUserId, projectLock, alreadyDisposedLocks, recentNotificationId, currentNotifications,
            notSeenNotifications, processedIssueChanges)
    {
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Stores each argument as given. The collections are kept by reference, so later changes the
    /// caller makes to them show through this event.
    /// </summary>
    public IssueNotificationsArchivedV3(Id<IssueNotifications> id, int version, Id<Issue> issueId, Id<User> ownerUserId, ProjectIssueLock? projectLock,
        IReadOnlyCollection<ProjectIssueLock> alreadyDisposedLocks, int recentNotificationId, IReadOnlyCollection<IssueNotification> currentNotifications,
        IReadOnlyCollection<Id<IssueNotification>> notSeenNotifications, IReadOnlyCollection<string> processedIssueChanges)
    {
        Id = id;
        Version = version;
        IssueId = issueId;
        OwnerUserId = ownerUserId;
        ProjectLock = projectLock;
        AlreadyDisposedLocks = alreadyDisposedLocks;
        RecentNotificationId = recentNotificationId;
        CurrentNotifications = currentNotifications;
        NotSeenNotifications = notSeenNotifications;
        ProcessedIssueChanges = processedIssueChanges;
    }
}
