/*
 * A domain event that appends an activity to a stream with no recipient user, carrying the stream,
 * the issue, the activity and its id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueActivities.Events;

public class SharedActivityAppendedV1 : DomainEvent
{
    public Id<IssueActivityStream> StreamId { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<IIssueActivity> ActivityId { get; private set; }
    public IIssueActivity Activity { get; private set; }

    protected SharedActivityAppendedV1()
    {
    }

    public SharedActivityAppendedV1(Id<IssueActivityStream> streamId, Id<Issue> issueId, IIssueActivity activity)
    {
        StreamId = streamId;
        IssueId = issueId;
        Activity = activity;
        // Copied from the activity rather than passed separately, so it always matches
        // Activity.Id; a null activity throws here.
        ActivityId = activity.Id;
    }
}
