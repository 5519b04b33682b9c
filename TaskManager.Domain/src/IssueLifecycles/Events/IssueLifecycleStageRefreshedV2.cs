/*
 * Event recording a refresh of an issue lifecycle's stage. It holds the lifecycle and issue ids,
 * the editor, the refresh time and an optional next stage transition date. Its EventName attribute
 * gives it a fixed name ending in v2. A second constructor chains to the first and then clones
 * common properties from a source event. GetIssueId serves IIssueEvent.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

[EventName("IssueLifecycles.IssueLifecycleStageRefreshed.v2")]
public class IssueLifecycleStageRefreshedV2: DomainEvent, IIssueEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public DateTime RefreshedAt { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    /// <summary>
    /// Null when the caller leaves out the optional last argument of the first public constructor.
    /// </summary>
    public DateTime? NextStageTransitionDate { get; protected set; }

    protected IssueLifecycleStageRefreshedV2() { }

    public IssueLifecycleStageRefreshedV2(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> editorId,
        DateTime refreshedAt,
        DateTime? nextStageTransitionDate = null
    )
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        RefreshedAt = refreshedAt;
        NextStageTransitionDate = nextStageTransitionDate;
    }

    /// <summary>
    /// The expireAt parameter is forwarded positionally as nextStageTransitionDate. Common
    /// properties are then copied from sourceEvent, after the fields are set.
    /// </summary>
    public IssueLifecycleStageRefreshedV2(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> editorId,
        DateTime refreshedAt,
        DateTime? expireAt,
        IDomainEvent sourceEvent
    ) :
        this(id, issueId, editorId, refreshedAt, expireAt)
    {
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Returns the stored IssueId so the event can be handled as an IIssueEvent.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
