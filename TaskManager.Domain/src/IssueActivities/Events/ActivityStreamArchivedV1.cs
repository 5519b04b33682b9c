/*
 * A domain event that captures an activity stream's whole state when it is archived. It holds the
 * stream and issue ids, the owner, the version, the stream items and the activity id counter. The
 * event implements IArchiveStream and IEvent, and StreamId exposes the stream id as its string
 * value.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueActivities.Events;

public class ActivityStreamArchivedV1 : DomainEvent, IArchiveStream, IEvent
{
    public Id<IssueActivityStream> ActivityStreamId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public IReadOnlyCollection<ActivityStreamItem> Activities { get; protected set; }
    public int ActivityIdCounter { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public int Version { get; protected set; }
    public string StreamId => ActivityStreamId.Value;

    protected ActivityStreamArchivedV1()
    {
    }

    public ActivityStreamArchivedV1(Id<IssueActivityStream> activityStreamId,
        int version,
        Id<User> ownerUserId,
        Id<Issue> issueId,
        IReadOnlyCollection<ActivityStreamItem> activities,
        int activityIdCounter)
    {
        ActivityStreamId = activityStreamId;
        IssueId = issueId;
        // Only the collection reference is stored; no copy is made here, unlike
        // CommentCreatedActivity, which copies its contents.
        Activities = activities;
        ActivityIdCounter = activityIdCounter;
        OwnerUserId = ownerUserId;
        Version = version;
    }
}
