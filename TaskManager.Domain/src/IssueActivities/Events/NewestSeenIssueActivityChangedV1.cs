/*
 * An obsolete event recording that a user saw a given activity at a given time; newer code is
 * pointed to IssueActivityStreamLastSeenAtSetV1. Its only constructor is protected and
 * parameterless, so shown code cannot create one with values.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Events;

[Obsolete("Use IssueActivityStreamLastSeenAtSetV1 instead")]
public class NewestSeenIssueActivityChangedV1 : DomainEvent, IInitializeStream
{
    public Id<IssueActivityStreamSeenLog> Id { get; private set; }
    public Id<IssueActivityStream> ActivityStreamId { get; private set; }
    public Id<User> OwnerUserId { get; private set; }
    public Id<IIssueActivity> ActivityId { get; private set; }
    public DateTime SeenAt { get; private set; }

    protected NewestSeenIssueActivityChangedV1()
    {
    }
}
