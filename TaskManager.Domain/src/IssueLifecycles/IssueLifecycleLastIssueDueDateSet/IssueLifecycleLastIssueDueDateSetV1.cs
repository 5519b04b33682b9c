/*
 * Records a due date set for the lifecycle's last issue, alongside the lifecycle, issue and owner
 * ids. The public constructor takes the common library's DateOnly and stores it as a DateTime.
 */
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleLastIssueDueDateSet;

[EventName("IssueLifecycles.IssueLifecycleLastIssueDueDateSet.v1")]
public class IssueLifecycleLastIssueDueDateSetV1 : DomainEvent
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; }
    public OwnerId OwnerId { get; protected set; }

    public IssueId IssueId { get; protected set; }

    /// <summary>
    /// This is the only property here with a public setter, so holders of the event can overwrite
    /// the stored date after construction.
    /// </summary>
    public DateTime IssueDueDate { get; set; }
    public IssueLifecycleLastIssueDueDateSetV1(
        Id id,
        IssueId issueId,
        OwnerId ownerId,
        DateOnly issueDueDate)
    {
        Id = id;
        IssueId = issueId;
        OwnerId = ownerId;
        // DateOnly here is the TaskManager.Common.Types type named by the alias, not
        // System.DateOnly. The value from its ToDateTime is what is stored.
        IssueDueDate = issueDueDate.ToDateTime();
    }

    protected IssueLifecycleLastIssueDueDateSetV1() { }
}
