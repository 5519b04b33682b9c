/*
 * Describes a cancelled help request on an issue, with editor, issue and assignee ids. It is
 * marked obsolete in favour of V2.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;

[Obsolete("Use IssueHelpRequestCancelledV2 instead")]
public class IssueHelpRequestCancelledV1: DomainEvent
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; } = default!;
    // ReSharper disable once UnusedMemberInSuper.Global
    public Id<User> AssigneeId { get; protected set; }

    /// <summary>
    /// This is the only constructor and it is protected, so only subclasses or reflection can
    /// create instances.
    /// </summary>
    protected IssueHelpRequestCancelledV1() { }
}
