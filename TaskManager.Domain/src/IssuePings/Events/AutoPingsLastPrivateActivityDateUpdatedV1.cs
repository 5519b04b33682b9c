/*
 * Event holding an optional date of the last private activity on an issue; its only constructor is
 * protected, and IssuePings handles it with an empty private When.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class AutoPingsLastPrivateActivityDateUpdatedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime? LastPrivateActivityDate { get; protected set; }

    protected AutoPingsLastPrivateActivityDateUpdatedV1()
    {
    }
}
