/*
 * Event holding an IssuePings stream id and an issue id; its only constructor is protected, and
 * the IssuePings handler for it changes no state.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class AutoPingDatesResetV1 : DomainEvent
{
    public Id<IssuePings> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected AutoPingDatesResetV1()
    {
    }
}
