/*
 * Stream-initializing event for an issue lifecycle. It holds the lifecycle id, the issue, the
 * owner, the starting stage, the management mode and an optional project lock. Its EventName
 * attribute fixes the stored name with a v3 suffix. One public constructor sets the fields; the
 * other chains to it and then copies common properties from a source event.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

// ReSharper disable once CheckNamespace
namespace TaskManager.Domain.IssueLifecycles.IssueLifecycleCreated;
using Issues;

[EventName("IssueLifecycles.IssueLifecycleCreated.v3")]
public class IssueLifecycleCreatedV3: DomainEvent, IInitializeStream
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; } = default!;
    public IssueLifecycleStage Stage { get; protected set; } = default!;
    public ManagementMode Mode { get; protected set; } = default!;
    /// <summary>
    /// Null when the lifecycle is created without a project lock.
    /// </summary>
    public ProjectIssueLock? Lock { get; protected set; }

    protected IssueLifecycleCreatedV3() { }

    public IssueLifecycleCreatedV3(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> ownerId,
        IssueLifecycleStage stage,
        ManagementMode mode,
        ProjectIssueLock? projectIssueLock
    )
    {
        Id = id;
        IssueId = issueId;
        OwnerId = ownerId;
        Stage = stage;
        Mode = mode;
        Lock = projectIssueLock;
    }

    /// <summary>
    /// Takes sourceEvent as a DomainEvent, where the other copying constructors in these events
    /// take an IDomainEvent. The fields are set by the chained constructor before the common
    /// properties are copied.
    /// </summary>
    public IssueLifecycleCreatedV3(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> ownerId,
        IssueLifecycleStage stage,
        ManagementMode mode,
        ProjectIssueLock? @lock,
        DomainEvent sourceEvent
    ) :
        this(id, issueId, ownerId, stage, mode, @lock)
    {
        CloneCommonProperties(sourceEvent);
    }
}
