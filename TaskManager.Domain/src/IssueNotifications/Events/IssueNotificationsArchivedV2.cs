/*
 * Obsolete archive event with the same snapshot fields as V1 except the management mode,
 * superseded by V3. Its setters and its only constructor are protected.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete("Use IssueNotificationsArchivedV3 instead.")]
public class IssueNotificationsArchivedV2 : DomainEvent, IArchiveStream
{
    public new Id<IssueNotifications> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public ProjectIssueLock? ProjectLock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    /// <summary>
    /// Counter of the most recent notification id at the time of archiving.
    /// </summary>
    public int RecentNotificationId { get; protected set; }
    public IReadOnlyCollection<IssueNotification> CurrentNotifications { get; protected set; }
    public IReadOnlyCollection<Id<IssueNotification>> NotSeenNotifications { get; protected set; }
    public IReadOnlyCollection<string> ProcessedIssueChanges { get; protected set; }
    /// <summary>
    /// The stream id is the notifications aggregate's id value, which links the archive to that
    /// stream; Version is stored separately.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }

    protected IssueNotificationsArchivedV2() { }
}
