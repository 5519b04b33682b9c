using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.DelaySet;

/// <summary>
/// Sets the issue's delay, time based or infinite.
/// </summary>
public class DelaySetV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public Delay Delay { get; protected set; } = default!;

    protected DelaySetV1() { }

    public DelaySetV1(Id<Issue> issueId, Id<User> collaboratorId, Delay delay)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        Delay = delay;
    }

    /// <summary>
    /// Used when upcasting, so the event keeps the given id and time.
    /// </summary>
    public DelaySetV1(Id<Issue> issueId, Id<User> collaboratorId, Delay delay, long eventId, DateTime occurredAt) : this(issueId, collaboratorId, delay)
    {
        EventId = eventId;
        OccuredAt = occurredAt;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
