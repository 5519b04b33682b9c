/*
 * A stream-initializing domain event that records the moment one user last saw one activity
 * stream, kept under a seen-log id. IssueActivityStreamSeenLog raises it from SetLastSeenDate, and
 * its matching When handler copies SeenAt into LastSeenAt.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Events;

public class IssueActivityStreamLastSeenAtSetV1 : DomainEvent, IInitializeStream
{
    public Id<IssueActivityStreamSeenLog> Id { get; private set; }
    public Id<IssueActivityStream> ActivityStreamId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }
    public DateTime SeenAt { get; private set; }

    protected IssueActivityStreamLastSeenAtSetV1()
    {
    }

    public IssueActivityStreamLastSeenAtSetV1(Id<IssueActivityStreamSeenLog> id,
        Id<IssueActivityStream> activityStreamId, Id<User> ownerUserId,
        DateTime seenAt)
    {
        Id = id;
        ActivityStreamId = activityStreamId;
        OwnerUserId = ownerUserId;
        SeenAt = seenAt;
    }

    /// <summary>
    /// The chained constructor sets the four values first; the given event is then handed to
    /// CloneCommonProperties, so this overload is the one to use when the new event must carry
    /// properties from an existing domain event.
    /// </summary>
    public IssueActivityStreamLastSeenAtSetV1(Id<IssueActivityStreamSeenLog> id,
        Id<IssueActivityStream> activityStreamId, Id<User> ownerUserId,
        DateTime seenAt, IDomainEvent domainEvent) : this(id, activityStreamId, ownerUserId, seenAt)
    {
        CloneCommonProperties(domainEvent);
    }
}
