/*
 * Event recording that an issue lifecycle's management mode changed. It carries only the lifecycle
 * id, the issue id and the new mode, with no editor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class IssueLifecycleManagementModeChangedV1: DomainEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    /// <summary>
    /// Only the new mode is stored, so the previous mode can't be read from this event.
    /// </summary>
    public ManagementMode NewManagementMode { get; protected set; } = default!;

    protected IssueLifecycleManagementModeChangedV1() { }

    public IssueLifecycleManagementModeChangedV1(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        ManagementMode newManagementMode
    )
    {
        Id = id;
        IssueId = issueId;
        NewManagementMode = newManagementMode;
    }
}
