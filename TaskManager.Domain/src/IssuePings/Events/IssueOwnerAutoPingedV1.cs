/*
 * Event describing an automatic ping of an issue's owner, with the ping date, an optional next
 * owner ping date, a days-left count and a time-passed percentage; IssuePings accepts it through
 * an empty public When.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class IssueOwnerAutoPingedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueOwnerUserId { get; protected set; }
    public DateTime PingDate { get; protected set; }
    public DateTime? NextOwnerPingDate { get; protected set; }
    public int DaysLeft { get; protected set; }
    public int TimePassedPercent { get; protected set; }

    protected IssueOwnerAutoPingedV1()
    {
    }
}
