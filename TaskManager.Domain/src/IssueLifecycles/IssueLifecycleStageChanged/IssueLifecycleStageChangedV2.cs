/*
 * Records a stage change with the editor, time, new Stage, an optional due date and an optional
 * NextStageTransitionDate. One public constructor builds the event from its values. The other
 * first does the same, then passes a source event to the base CloneCommonProperties, so a derived
 * event can take over what that method copies.
 */
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChanged;

[EventName("IssueLifecycles.IssueLifecycleStageChanged.v2")]
public class IssueLifecycleStageChangedV2 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; }

    public IssueId IssueId { get; protected set; }
    public IssueLifecycleStage Stage { get; protected set; }

    public DateTime ChangedAt { get; protected set; }

    /// <summary>
    /// IssueLifecycle editor Id
    /// </summary>
    public OwnerId EditorId { get; protected set; }
    public DateTime? IssueDueDate { get; protected set; }
    /// <summary>
    /// Null when the caller passes no next transition date; nothing here computes it from Stage or
    /// ChangedAt.
    /// </summary>
    public DateTime? NextStageTransitionDate { get; protected set; }
    protected IssueLifecycleStageChangedV2() { }

    /// <summary>
    /// The chained constructor runs first and sets every field. CloneCommonProperties then runs
    /// with sourceEvent, so anything it assigns is applied on top. The argument named expireAt ends
    /// up in NextStageTransitionDate.
    /// </summary>
    public IssueLifecycleStageChangedV2(
        Id id,
        IssueId issueId,
        OwnerId editorId,
        IssueLifecycleStage stage,
        DateTime changedAt,
        DateOnly? issueDueDate,
        DateTime? expireAt,
        IDomainEvent sourceEvent)
        : this(id, issueId, editorId, stage, changedAt, issueDueDate, expireAt)
    {
        CloneCommonProperties(sourceEvent);
    }

    public IssueLifecycleStageChangedV2(
        Id id,
        IssueId issueId,
        OwnerId editorId,
        IssueLifecycleStage stage,
        DateTime changedAt,
        DateOnly? issueDueDate,
        DateTime? nextStageTransitionDate)
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        Stage = stage;
        ChangedAt = changedAt;
        // The null-conditional keeps a missing due date as null. A given date is converted by the
        // common DateOnly's ToDateTime.
        IssueDueDate = issueDueDate?.ToDateTime();
        NextStageTransitionDate = nextStageTransitionDate;
    }
    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
