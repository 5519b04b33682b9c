/*
 * Records a lifecycle stage change for an issue: who changed it, when, the new Stage and an
 * optional due date. The class carries Obsolete, and its public constructor is a compile-time
 * error to call. It still implements IIssueEvent and IChangeIssueLifecycleStage, so code typed
 * against those interfaces can hold instances.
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

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChanged;

[EventName("IssueLifecycles.IssueLifecycleStageChanged.v1")]
[Obsolete("Use IssueLifecycleStageChangedV2")]
public class IssueLifecycleStageChangedV1 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage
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
    /// <summary>
    /// Nullable, so a stage change without a due date stores null here rather than a sentinel date.
    /// </summary>
    public DateTime? IssueDueDate { get; protected set; }

    protected IssueLifecycleStageChangedV1() { }

    /// <summary>
    /// Because the attribute's error flag is true, any source that calls this constructor fails to
    /// compile. That leaves the protected constructor as the only usable one.
    /// </summary>
    [Obsolete("Use IssueLifecycleStageChangedAutomaticallyV1 or IssueLifecycleStageChangedByDueDateV1", true)]
    public IssueLifecycleStageChangedV1(
        Id id,
        IssueId issueId,
        OwnerId editorId,
        IssueLifecycleStage stage,
        DateTime changedAt,
        DateTime? issueDueDate)
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        Stage = stage;
        ChangedAt = changedAt;
        IssueDueDate = issueDueDate;
    }

    /// <summary>
    /// Returns the stored IssueId unchanged; it is default if nothing assigned it.
    /// </summary>
    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
