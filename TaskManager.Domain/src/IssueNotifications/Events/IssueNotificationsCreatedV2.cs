/*
 * Domain event recording the creation of an issue's notification stream. It carries the stream id,
 * the issue, the owning user, the project lock at creation (null when there is none) and the
 * management mode, and it implements IInitializeStream. Private setters fix each value once a
 * constructor has run.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete(@"Use IssueNotificationsCreatedV2 instead.")]
public class IssueNotificationsCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }
    public ProjectIssueLock? Lock { get; private set; }
    public ManagementMode ManagementMode { get; private set; }

    /// <summary>
    /// Protected and empty, so only derived types or code that invokes it by reflection can create
    /// an instance without a payload.
    /// </summary>
    protected IssueNotificationsCreatedV2()
    {
    }

    public IssueNotificationsCreatedV2(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> ownerUserId,
        ProjectIssueLock? projectIssueLock,
        ManagementMode managementMode,
        IDomainEvent sourceEvent
    ) : this(id, issueId, ownerUserId, projectIssueLock, managementMode)
    {
        // Runs after the chained constructor has set the payload, then copies the shared event
        // properties from sourceEvent onto this event.
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Overload that sets only the payload; the source-event overload chains here before cloning.
    /// </summary>
    public IssueNotificationsCreatedV2(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        Id<User> ownerUserId,
        ProjectIssueLock? projectIssueLock,
        ManagementMode managementMode)
    {
        Id = id;
        IssueId = issueId;
        OwnerUserId = ownerUserId;
        Lock = projectIssueLock;
        ManagementMode = managementMode;
    }
}
