/*
 * A domain event that records a counter value issued for activity ids on one activity stream,
 * together with that stream's id.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueActivities.Events;

public class ActivityIdGeneratedV1 : DomainEvent
{
    public Id<IssueActivityStream> StreamId { get; private set; }
    public int Counter { get; private set; }

    protected ActivityIdGeneratedV1()
    {
    }

    public ActivityIdGeneratedV1(Id<IssueActivityStream> streamId, int counter)
    {
        StreamId = streamId;
        Counter = counter;
    }
}
