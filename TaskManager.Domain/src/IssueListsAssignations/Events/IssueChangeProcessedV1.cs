/*
 * Obsolete form of IssueChangeProcessedV2 with the same Id and ChangeId; any use raises a compiler
 * warning pointing to V2.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueListsAssignations.Events;

[Obsolete("Use IssueChangeProcessedV2 instead")]
public class IssueChangeProcessedV1 : DomainEvent
{
    public Id<IssueListsAssignation> Id { get; protected set; }

    public string ChangeId { get; protected set; }

    protected IssueChangeProcessedV1()
    {
    }
}
