/*
 * Event recording a next stage transition date for an issue lifecycle, together with the lifecycle
 * and issue ids.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class NextStageTransitionDateSetV1: DomainEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    /// <summary>
    /// Nullable, so the event can be created and stored without any date.
    /// </summary>
    public DateTime? NextStageTransitionDate { get; protected set; }

    protected NextStageTransitionDateSetV1() { }

    /// <summary>
    /// Assigns the values exactly as given; no checks are made on the date or the ids.
    /// </summary>
    public NextStageTransitionDateSetV1(Id<IssueLifecycle> id, Id<Issue> issueId, DateTime? nextStageTransitionDate)
    {
        Id = id;
        IssueId = issueId;
        NextStageTransitionDate = nextStageTransitionDate;
    }
}
