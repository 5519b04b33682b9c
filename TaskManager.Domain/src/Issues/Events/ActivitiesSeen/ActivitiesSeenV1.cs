using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.ActivitiesSeen;

/// <summary>
/// Kept only to read stored streams; the issue ignores it, as the seen activities now live in the
/// user's activity stream seen log.
/// </summary>
[Obsolete("Seen activities are recorded by IssueActivityStreamSeenLog")]
public class ActivitiesSeenV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> UserId { get; protected set; }

    protected ActivitiesSeenV1() { }
}
