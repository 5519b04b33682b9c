/*
 * Snapshot event that records an issue lifecycle's full state when its stream is archived. It
 * holds the stage, management mode, optional current lock, locks already disposed, stage-change
 * trigger, stage-entry date, last issue due date and version. It implements IArchiveStream and
 * exposes the lifecycle id as StreamId. It is marked obsolete in favour of V2, and its public
 * constructor fills every property from arguments.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueLifecycles.Events;

[Obsolete("Use IssueLifecycleArchivedV2")]
public class IssueLifecycleArchivedV1: DomainEvent, IArchiveStream, IEvent
{
    public IssueLifecycleStage Stage { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    /// <summary>
    /// Nullable, so an archived lifecycle can be recorded with no current lock.
    /// </summary>
    public ProjectIssueLock? Lock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; } = default!;

    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; }
    public ManagementMode Mode { get; protected set; } = default!;
    public ChangeTrigger StageChangeTriggeredBy { get; protected set; }
    public DateTime MovedToCurrentStageDate { get; protected set; }
    public DateOnly? LastIssueDueDate { get; protected set; }
    /// <summary>
    /// Taken as given from the caller; this class does not check it against any stream.
    /// </summary>
    public int Version { get; protected set; }

    protected IssueLifecycleArchivedV1() { }

    public IssueLifecycleArchivedV1(
        Id<IssueLifecycle> id,
        int version,
        Id<Issue> issueId,
        Id<User> ownerId,
        IssueLifecycleStage stage,
        ManagementMode mode,
        ProjectIssueLock? projectIssueLock,
        ChangeTrigger stageChangeTriggeredBy,
        DateTime movedToCurrentStageDate,
        DateOnly? lastIssueDueDate,
        IReadOnlyCollection<ProjectIssueLock>? alreadyDisposedLocks)
    {
        Id = id;
        IssueId = issueId;
        OwnerId = ownerId;
        Stage = stage;
        Mode = mode;
        Lock = projectIssueLock;
        StageChangeTriggeredBy = stageChangeTriggeredBy;
        MovedToCurrentStageDate = movedToCurrentStageDate;
        LastIssueDueDate = lastIssueDueDate;
        // A null argument becomes an empty array, so AlreadyDisposedLocks is non-null on events
        // built through this constructor.
        AlreadyDisposedLocks = alreadyDisposedLocks ?? Array.Empty<ProjectIssueLock>();
        Version = version;
    }

    /// <summary>
    /// Uses the Value of the lifecycle id as the stream identifier for IArchiveStream.
    /// </summary>
    public string StreamId => Id.Value;
}
