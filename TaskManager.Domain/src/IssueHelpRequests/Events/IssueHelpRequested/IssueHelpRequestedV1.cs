/*
 * Earlier help-requested event, holding editor, issue, assignee and requester ids, and marked
 * obsolete in favour of V2. Like the other notification-changing events, it reports its issue
 * through GetIssueId.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;

[Obsolete("Use IssueHelpRequestedV2 instead")]
public class IssueHelpRequestedV1: DomainEvent, IChangeIssueNotifications, IEvent
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }  = default!;
    public Id<User> AssigneeId { get; protected set; }
    // ReSharper disable once UnusedMemberInSuper.Global
    public Id<User> RequesterId { get; protected set; }

    /// <summary>
    /// This is the only constructor and it is protected, so instances can't be created directly.
    /// </summary>
    protected IssueHelpRequestedV1() { }

    public Id<Issue> GetIssueId() => IssueId;
}
