/*
 * A stream-initializing domain event that creates an activity stream and ties its new id to a
 * single issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueActivities.Events;

public class IssueActivityStreamCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<IssueActivityStream> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }

    protected IssueActivityStreamCreatedV1()
    {
    }

    public IssueActivityStreamCreatedV1(Id<IssueActivityStream> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
}
