/*
 * Event describing an automatic ping of an issue's requester, with the assignee id, ping date,
 * days-left count and time-passed percentage; only its protected constructor can build it, and
 * IssuePings replays it with an empty handler.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class IssueRequesterAutoPingedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueRequesterUserId { get; protected set; }
    public Id<User> IssueAssigneeUserId { get; protected set; }
    public DateTime PingDate { get; protected set; }
    public int DaysLeft { get; protected set; }
    public int TimePassedPercent { get; protected set; }

    protected IssueRequesterAutoPingedV1()
    {
    }
}
