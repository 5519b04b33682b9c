/*
 * Records that a help request on an issue was cancelled, naming the editor, issue, assignee and
 * requester. It is marked obsolete in favour of V3. Through IChangeIssueNotifications it reports
 * which issue it affects.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;

[Obsolete("Use IssueHelpRequestCancelledV3 instead")]
public class IssueHelpRequestCancelledV2: DomainEvent, IChangeIssueNotifications, IEvent
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; } = default!;
    // ReSharper disable once UnusedMemberInSuper.Global
    public Id<User> AssigneeId { get; protected set; }
    // ReSharper disable once UnusedMemberInSuper.Global
    public Id<User> RequesterId { get; protected set; }

    protected IssueHelpRequestCancelledV2() { }

    /// <summary>
    /// Returns the stored IssueId unchanged, which is what IChangeIssueNotifications needs from the
    /// event.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
