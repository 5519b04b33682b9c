/*
 * Event recording that an editor set a workgroup section on an issue, with the workgroup, section,
 * issue and attach time. AttachedAt is stored exactly as passed; the event reads no clock and does
 * not check the DateTime kind.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.WorkgroupSectionSet;

public class WorkgroupSectionSetV1 : DomainEvent
{
    public Id<User> EditorId { get; protected set; } = default!;
    public Id<WorkgroupSection> SectionId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public DateTime AttachedAt { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; } = default!;

    protected WorkgroupSectionSetV1()
    {
    }

    public WorkgroupSectionSetV1(Id<User> editorId, Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId,
        Id<Issue> issueId, DateTime attachedAt)
    {
        EditorId = editorId;
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        IssueId = issueId;
        AttachedAt = attachedAt;
    }
}
