/*
 * Event that starts an IssueHelpRequests stream. The aggregate's constructor applies it, and the
 * aggregate's When handler copies Id and IssueId onto itself. The longer constructor also clones
 * common properties from a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated;

public class IssueHelpRequestsCreatedV2: DomainEvent, IInitializeStream
{
    public Id<IssueHelpRequests> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;

    protected IssueHelpRequestsCreatedV2() { }

    /// <summary>
    /// The ids are assigned through the chained constructor before shared metadata is copied from
    /// sourceEvent.
    /// </summary>
    public IssueHelpRequestsCreatedV2(Id<IssueHelpRequests> id, Id<Issue> issueId, IDomainEvent sourceEvent) :
        this(id, issueId)
    {
        CloneCommonProperties(sourceEvent);
    }

    public IssueHelpRequestsCreatedV2(Id<IssueHelpRequests> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
}
