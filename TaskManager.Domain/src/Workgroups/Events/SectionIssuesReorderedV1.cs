/*
 * Carries a new order of issues within one workgroup section as a list of issue identifiers.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionIssuesReorderedV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<WorkgroupSection> SectionId { get; protected set; }

    /// <summary>
    /// An issue's position in this list is its place in the section, and the constructor keeps the
    /// given list without checking it.
    /// </summary>
    public IReadOnlyList<Id<Issue>> OrderedIssues { get; protected set; }
    
    protected SectionIssuesReorderedV1() { }

    public SectionIssuesReorderedV1(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId, IReadOnlyList<Id<Issue>> orderedIssues)
    {
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        OrderedIssues = orderedIssues;
    }
}
