/*
 * Obsolete event recording that a lifecycle's stage was refreshed by an editor at a given time. As
 * an IIssueEvent it exposes its issue through GetIssueId.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

[Obsolete("Use IssueLifecycleStageRefreshedV2")]
public class IssueLifecycleStageRefreshedV1: DomainEvent, IIssueEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    /// <summary>
    /// Supplied by the caller instead of being read from a clock here.
    /// </summary>
    public DateTime RefreshedAt { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    protected IssueLifecycleStageRefreshedV1() { }

    public IssueLifecycleStageRefreshedV1(Id<IssueLifecycle> id, Id<Issue> issueId, Id<User> editorId, DateTime refreshedAt)
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        RefreshedAt = refreshedAt;
    }

    /// <summary>
    /// Returns the stored IssueId, as IIssueEvent requires.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
