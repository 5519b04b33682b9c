/*
 * Holds the data recorded when an issue lifecycle is created: the lifecycle Id, its owner, the
 * issue it follows and its starting Stage. It is tagged with an EventName and marked
 * IInitializeStream, unlike the due-date events here.
 */
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleCreated;

[EventName("IssueLifecycles.IssueLifecycleCreated.v1")]
public class IssueLifecycleCreatedV1 : DomainEvent, IInitializeStream
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; }
    /// <summary>
    /// IssueLifecycle owner Id
    /// </summary>
    public OwnerId OwnerId { get; protected set; }

    public IssueId IssueId { get; protected set; }
    public IssueLifecycleStage Stage { get; protected set; }

    /// <summary>
    /// The only constructor is protected, and every setter is protected too, so code outside the
    /// class and its subclasses can neither build this event with new nor fill its fields.
    /// </summary>
    protected IssueLifecycleCreatedV1() { }
}
