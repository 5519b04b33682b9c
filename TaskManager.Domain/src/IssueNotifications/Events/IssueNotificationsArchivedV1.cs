/*
 * Obsolete archive event capturing a notifications stream's state: issue, owner, management mode,
 * current and already-disposed project locks, latest notification counter, current and unseen
 * notifications, and processed change ids. It has only a protected parameterless constructor and
 * protected setters, so its values can be set only from this class or its subclasses.
 */
using System;
using System.Collections.Generic;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete("Use IssueNotificationsArchivedV3 instead.")]
public class IssueNotificationsArchivedV1 : DomainEvent, IArchiveStream
{
    public new Id<IssueNotifications> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    /// <summary>
    /// Only this version carries the management mode; V2 and V3 leave it out.
    /// </summary>
    public ManagementMode ManagementMode { get; protected set; }
    public ProjectIssueLock? ProjectLock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public int RecentNotificationId { get; protected set; }
    public IReadOnlyCollection<IssueNotification> CurrentNotifications { get; protected set; }
    public IReadOnlyCollection<Id<IssueNotification>> NotSeenNotifications { get; protected set; }
    public IReadOnlyCollection<string> ProcessedIssueChanges { get; protected set; }

    public string StreamId => Id.Value;
    public int Version { get; protected set; }

    protected IssueNotificationsArchivedV1() { }
}
