/*
 * Event recording that an editor detached a workgroup section from an issue, with the workgroup,
 * section, issue and detach time. DetachedAt is stored exactly as passed; the event reads no clock
 * and does not check the DateTime kind.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.WorkgroupSectionDetached;

public class WorkgroupSectionDetachedV1 : DomainEvent
{
    public Id<User> EditorId { get; protected set; } = default!;
    public Id<WorkgroupSection> SectionId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public DateTime DetachedAt { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; } = default!;

    protected WorkgroupSectionDetachedV1()
    {
    }

    public WorkgroupSectionDetachedV1(Id<User> editorId, Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId,
        Id<Issue> issueId, DateTime detachedAt)
    {
        EditorId = editorId;
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        IssueId = issueId;
        DetachedAt = detachedAt;
    }
}
