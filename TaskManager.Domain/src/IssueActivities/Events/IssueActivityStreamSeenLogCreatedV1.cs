/*
 * A stream-initializing domain event that creates a seen log for one user on one activity stream.
 * IssueActivityStreamSeenLog applies it in its first constructor, and its When handler takes the
 * log's id, stream and owner from the event.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Events;

public class IssueActivityStreamSeenLogCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<IssueActivityStreamSeenLog> Id { get; private set; }
    public Id<IssueActivityStream> ActivityStreamId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }

    protected IssueActivityStreamSeenLogCreatedV1()
    {
    }

    public IssueActivityStreamSeenLogCreatedV1(Id<IssueActivityStreamSeenLog> id,
        Id<IssueActivityStream> activityStreamId, Id<User> ownerUserId)
    {
        Id = id;
        ActivityStreamId = activityStreamId;
        OwnerUserId = ownerUserId;
    }
}
