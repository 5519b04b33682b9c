/*
 * Event naming an assignation and an issue, with no public constructor; the aggregate's handler
 * for it leaves state unchanged.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class DraftUnmarkedV1 : DomainEvent
{
    public Id<IssueListsAssignation> Id { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }

    protected DraftUnmarkedV1()
    {
    }
}
