/*
 * Records that an issue was moved to the Tomorrow stage by an editor at a given time. The Stage is
 * fixed by the public constructor. Besides IIssueEvent and IChangeIssueLifecycleStage, the class
 * implements IChangeIssueNotifications, so notification handling can react to it.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueMovedToTomorrowStage;

[EventName("IssueLifecycles.IssueMovedToTomorrowStage.v1")]
[Obsolete("Use IssueMovedToTomorrowStageV1")]
public class IssueMovedToTomorrowStageV1 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage, IChangeIssueNotifications
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; } = default!;

    public IssueId IssueId { get; protected set; }
    public IssueLifecycleStage Stage { get; protected set; }

    public DateTime MovedAt { get; protected set; }

    /// <summary>
    /// IssueLifecycle editor Id
    /// </summary>
    public OwnerId EditorId { get; protected set; }
    
    protected IssueMovedToTomorrowStageV1() { }

    public IssueMovedToTomorrowStageV1(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt)
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        // Hard-coded to Tomorrow, so callers cannot produce this event with any other stage.
        Stage = IssueLifecycleStage.Tomorrow;
        MovedAt = movedAt;
    }

    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
