/*
 * Records that the due date of the lifecycle's last issue was cleared, naming the lifecycle, its
 * issue and its owner. Unlike the creation events, it has a public constructor, so domain code can
 * raise it directly.
 */
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleLastIssueDueDateRemoved;

[EventName("IssueLifecycles.IssueLifecycleLastIssueDueDateRemoved.v1")]
public class IssueLifecycleLastIssueDueDateRemovedV1 : DomainEvent
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; }
    public OwnerId OwnerId { get; protected set; }

    public IssueId IssueId { get; protected set; }

    protected IssueLifecycleLastIssueDueDateRemovedV1() { }

    /// <summary>
    /// Copies the three ids as given, with no null or equality checks. The argument order (id,
    /// issueId, ownerId) differs from the property order.
    /// </summary>
    public IssueLifecycleLastIssueDueDateRemovedV1(
        Id id,
        IssueId issueId,
        OwnerId ownerId)
    {
        Id = id;
        IssueId = issueId;
        OwnerId = ownerId;
    }
}
