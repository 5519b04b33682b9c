/*
 * Records a move to the Tomorrow stage, with an optional NextStageTransitionDate. It is built
 * either from plain values or from those values plus a source event passed to
 * CloneCommonProperties. Like the other move events, it implements the issue, stage and
 * notification interfaces.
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

[EventName("IssueLifecycles.IssueMovedToTomorrowStage.v2")]
public class IssueMovedToTomorrowStageV2 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage, IChangeIssueNotifications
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

    protected IssueMovedToTomorrowStageV2() { }

    /// <summary>
    /// Stage is always set to Tomorrow. Leaving out the last argument stores null as the next
    /// transition date. The chained empty constructor contributes only the field initializers.
    /// </summary>
    public IssueMovedToTomorrowStageV2(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt, DateTime? nextStageTransitionDate = null) : this()
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        Stage = IssueLifecycleStage.Tomorrow;
        MovedAt = movedAt;
        NextStageTransitionDate = nextStageTransitionDate;
    }

    /// <summary>
    /// The field-setting constructor runs first, and then CloneCommonProperties runs with
    /// sourceEvent, so its assignments come last. The argument named expireAt becomes
    /// NextStageTransitionDate.
    /// </summary>
    public IssueMovedToTomorrowStageV2(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt,
        DateTime? expireAt, IDomainEvent sourceEvent)
        : this(id, issueId, editorId, movedAt, expireAt)
    {
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Returns the stored IssueId as is; it is never computed from other fields.
    /// </summary>
    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
