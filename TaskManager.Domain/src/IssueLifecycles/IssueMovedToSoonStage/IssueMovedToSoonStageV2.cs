/*
 * Records a move to the Soon stage, with an optional NextStageTransitionDate. It is built either
 * from plain values or from those values plus a source event passed to CloneCommonProperties. It
 * implements the issue, stage and notification interfaces like the other move events.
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

namespace TaskManager.Domain.IssueLifecycles.IssueMovedToSoonStage;

[EventName("IssueLifecycles.IssueMovedToSoonStage.v2")]
public class IssueMovedToSoonStageV2 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage, IChangeIssueNotifications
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

    public DateTime? NextStageTransitionDate { get; protected set; }

    protected IssueMovedToSoonStageV2() { }

    /// <summary>
    /// Stage is always set to Soon here. Leaving out the last argument stores null as the next
    /// transition date. The chained empty constructor contributes only the field initializers.
    /// </summary>
    public IssueMovedToSoonStageV2(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt, DateTime? nextStageTransitionDate = null)
        : this()
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        Stage = IssueLifecycleStage.Soon;
        MovedAt = movedAt;
        NextStageTransitionDate = nextStageTransitionDate;
    }

    /// <summary>
    /// The field-setting constructor runs first, and then CloneCommonProperties is applied with
    /// sourceEvent, so its assignments come last. The argument named expireAt becomes
    /// NextStageTransitionDate.
    /// </summary>
    public IssueMovedToSoonStageV2(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt, DateTime? expireAt, IDomainEvent sourceEvent)
        : this(id, issueId, editorId, movedAt, expireAt)
    {
        CloneCommonProperties(sourceEvent);
    }

    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
