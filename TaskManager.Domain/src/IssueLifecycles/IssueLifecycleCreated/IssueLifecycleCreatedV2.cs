/*
 * Holds the same lifecycle-creation data as IssueLifecycleCreatedV1, plus the ManagementMode in
 * force, under its own EventName. Like that class, it is marked IInitializeStream and exposes only
 * protected setters and a protected constructor.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleCreated;

[EventName("IssueLifecycles.IssueLifecycleCreated.v2")]
public class IssueLifecycleCreatedV2 : DomainEvent, IInitializeStream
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
    /// Mode is the only member not found on IssueLifecycleCreatedV1.
    /// </summary>
    public ManagementMode Mode { get; protected set; }

    /// <summary>
    /// Being protected, this constructor leaves all five properties unset for anyone outside the
    /// class hierarchy.
    /// </summary>
    protected IssueLifecycleCreatedV2() { }
}
