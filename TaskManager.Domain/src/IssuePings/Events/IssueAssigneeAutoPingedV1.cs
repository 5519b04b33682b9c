/*
 * Event describing an automatic ping of an issue's assignee, with the requester id, the ping date,
 * optional next assignee and requester ping dates, a days-left count and a time-passed percentage.
 * Its only constructor is protected, and the public IssuePings handler for it has an empty body,
 * so replaying it leaves the aggregate unchanged.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class IssueAssigneeAutoPingedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueAssigneeUserId { get; protected set; }
    public Id<User> IssueRequesterUserId { get; protected set; }
    public DateTime PingDate { get; protected set; }
    public DateTime? NextAssigneePingDate { get; protected set; }
    public DateTime? NextRequesterPingDate { get; protected set; }
    public int DaysLeft { get; protected set; }
    public int TimePassedPercent { get; protected set; }

    protected IssueAssigneeAutoPingedV1()
    {
    }
}
