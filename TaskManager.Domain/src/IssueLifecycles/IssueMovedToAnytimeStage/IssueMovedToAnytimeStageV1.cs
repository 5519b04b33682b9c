/*
 * Records that an issue was moved to the Anytime stage by an editor at a given time. The Stage is
 * fixed by the public constructor instead of being passed in. Besides IIssueEvent and
 * IChangeIssueLifecycleStage, the class implements IChangeIssueNotifications, so notification
 * handling can react to it.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using Id = TaskManager.Common.Id<TaskManager.Domain.IssueLifecycles.IssueLifecycle>;
using IssueId = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;
using OwnerId = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Domain.IssueLifecycles.IssueMovedToAnytimeStage;

[EventName("IssueLifecycles.IssueMovedToAnytimeStage.v1")]
[Obsolete("Use IssueMovedToAnytimeStageV2")]
public class IssueMovedToAnytimeStageV1 : DomainEvent, IIssueEvent, IChangeIssueLifecycleStage, IChangeIssueNotifications
{
    /// <summary>
    /// IssueLifecycle Id
    /// </summary>
    public Id Id { get; protected set; } = default!;

    public IssueId IssueId { get; protected set; }
    public IssueLifecycleStage Stage { get; protected set; }

    public DateTime MovedAt { get; protected set; }

    /// <summary>
    /// IssueLifecycle editor Id
    /// </summary>
    public OwnerId EditorId { get; protected set; }

    protected IssueMovedToAnytimeStageV1() { }

    public IssueMovedToAnytimeStageV1(Id id, IssueId issueId, OwnerId editorId, DateTime movedAt)
    {
        Id = id;
        IssueId = issueId;
        EditorId = editorId;
        // Hard-coded to Anytime, so callers cannot produce this event with any other stage.
        Stage = IssueLifecycleStage.Anytime;
        MovedAt = movedAt;
    }

    public IssueId GetIssueId()
    {
        return IssueId;
    }
}
