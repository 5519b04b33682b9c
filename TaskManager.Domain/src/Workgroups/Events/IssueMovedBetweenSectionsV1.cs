/*
 * Carries, as a DomainEvent, the move of an issue from one workgroup section to another: the
 * workgroup, both section identifiers, the issue and the time of the move.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class IssueMovedBetweenSectionsV1 : DomainEvent
{
    public Id<WorkgroupSection> FromSectionId { get; protected set; }
    public Id<WorkgroupSection> ToSectionId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime MovedAt { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    
    /// <summary>
    /// Leaves every property at its default value, and only a derived type or reflection can call
    /// it.
    /// </summary>
    protected IssueMovedBetweenSectionsV1() { }

    /// <summary>
    /// Takes the workgroup first and the issue last, and stores each argument unchanged with no
    /// checks.
    /// </summary>
    public IssueMovedBetweenSectionsV1(Id<Workgroup> workgroupId, Id<WorkgroupSection> fromSectionId, Id<WorkgroupSection> toSectionId, Id<Issue> issueId, DateTime movedAt)
    {
        WorkgroupId = workgroupId;
        FromSectionId = fromSectionId;
        ToSectionId = toSectionId;
        IssueId = issueId;
        MovedAt = movedAt;
    }
}
