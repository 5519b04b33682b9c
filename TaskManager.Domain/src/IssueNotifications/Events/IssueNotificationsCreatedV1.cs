/*
 * Obsolete stream-initializing event for a notifications aggregate, holding its issue, owner user
 * and optional project lock. Its private setters and protected constructor leave no public way to
 * build it, and V2 replaces it.
 */
using System;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete($"Use {nameof(IssueNotificationsCreatedV2)}")]
public class IssueNotificationsCreatedV1 : DomainEvent, IInitializeStream
{
    public new Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }
    public ProjectIssueLock? Lock { get; private set; }
    protected IssueNotificationsCreatedV1() { }
}
