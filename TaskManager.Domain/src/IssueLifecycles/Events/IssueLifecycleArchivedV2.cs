/*
 * Archive snapshot event for an issue lifecycle. It holds the stage, management mode, optional
 * current lock, locks already disposed, stage-entry date, last issue due date, version and an
 * optional next stage transition date. StreamId names the stream through the lifecycle id, and,
 * unlike V1, there is no stage-change trigger. One constructor takes the values directly; the
 * other forwards them to it and then copies common properties from a source event.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class IssueLifecycleArchivedV2: DomainEvent, IArchiveStream
{
    public IssueLifecycleStage Stage { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public ProjectIssueLock? Lock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; } = default!;

    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; }
    public ManagementMode Mode { get; protected set; } = default!;
    public DateTime MovedToCurrentStageDate { get; protected set; }
    public DateOnly? LastIssueDueDate { get; protected set; }
    public int Version { get; protected set; }
    /// <summary>
    /// Optional; it stays null when the caller leaves out the last constructor argument.
    /// </summary>
    public DateTime? NextStageTransitionDate { get; protected set; }

    protected IssueLifecycleArchivedV2() { }

    public IssueLifecycleArchivedV2(
        Id<IssueLifecycle> id,
        int version,
        Id<Issue> issueId,
        Id<User> ownerId,
        IssueLifecycleStage stage,
        ManagementMode mode,
        ProjectIssueLock? projectIssueLock,
        DateTime movedToCurrentStageDate,
        DateOnly? lastIssueDueDate,
        IReadOnlyCollection<ProjectIssueLock>? alreadyDisposedLocks,
        DateTime? nextStageTransitionDate = null
    )
    {
        Id = id;
        IssueId = issueId;
        OwnerId = ownerId;
        Stage = stage;
        Mode = mode;
        Lock = projectIssueLock;
        MovedToCurrentStageDate = movedToCurrentStageDate;
        LastIssueDueDate = lastIssueDueDate;
        // A null collection is replaced by an empty array, so readers never see null here on
        // events built this way.
        AlreadyDisposedLocks = alreadyDisposedLocks ?? Array.Empty<ProjectIssueLock>();
        Version = version;
        NextStageTransitionDate = nextStageTransitionDate;
    }

    /// <summary>
    /// Its expireAt parameter is passed as the last positional argument, so it ends up in
    /// NextStageTransitionDate even though the names differ.
    /// </summary>
    public IssueLifecycleArchivedV2(
        Id<IssueLifecycle> id,
        int version,
        Id<Issue> issueId,
        Id<User> ownerId,
        IssueLifecycleStage stage,
        ManagementMode mode,
        ProjectIssueLock? @lock,
        DateTime movedToCurrentStageDate,
        DateOnly? lastIssueDueDate,
        IReadOnlyCollection<ProjectIssueLock>? alreadyDisposedLocks,
        DateTime? expireAt,
        IDomainEvent sourceEvent
    ) :
        this(
            id,
            version,
            issueId,
            ownerId,
            stage,
            mode,
            @lock,
            movedToCurrentStageDate,
            lastIssueDueDate,
            alreadyDisposedLocks,
            expireAt )
    {
        // Runs only after the chained constructor has assigned every property.
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Uses the Value of the lifecycle id as the stream identifier that IArchiveStream requires.
    /// </summary>
    public string StreamId => Id.Value;
}
