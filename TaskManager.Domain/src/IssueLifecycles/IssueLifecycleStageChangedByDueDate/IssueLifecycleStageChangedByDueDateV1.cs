/*
 * Holds a stage change tied to the issue's due date, with the same six fields as the automatic
 * variant. It carries Obsolete and offers only a protected constructor. It still implements
 * IIssueEvent and IChangeIssueLifecycleStage alongside the other stage-change events.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChangedByDueDate;

[EventName("IssueLifecycles.IssueLifecycleStageChangedByDueDate.v1")]
[Obsolete]
public class IssueLifecycleStageChangedByDueDateV1 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage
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
    /// As the sole constructor, this protected one means code outside the hierarchy cannot create
    /// this event with new.
    /// </summary>
    protected IssueLifecycleStageChangedByDueDateV1() { }

    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
