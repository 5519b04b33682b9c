/*
 * Event holding an optional due date for an issue's pings; its only constructor is protected, and
 * IssuePings replays it through an empty private handler.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class AutoPingsDueDateUpdatedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime? DueDate { get; protected set; }

    protected AutoPingsDueDateUpdatedV1()
    {
    }
}
