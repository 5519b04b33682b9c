/*
 * A domain event that appends an activity to a stream for a single recipient user. It carries the
 * stream, the issue, the activity itself and the activity's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueActivities.Events;

public class PrivateActivityAppendedV1 : DomainEvent
{
    public Id<IssueActivityStream> StreamId { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<IIssueActivity> ActivityId { get; private set; }
    public IIssueActivity Activity { get; private set; }
    public Id<User> RecipientUserId { get; private set; }

    protected PrivateActivityAppendedV1()
    {
    }

    public PrivateActivityAppendedV1(Id<IssueActivityStream> streamId,
        Id<Issue> issueId,
        Id<User> recipientUserId,
        IIssueActivity activity)
    {
        StreamId = streamId;
        IssueId = issueId;
        Activity = activity;
        // Reads the id from the activity, so the two values cannot disagree; a null activity
        // throws here.
        ActivityId = activity.Id;
        RecipientUserId = recipientUserId;
    }
}
