/*
 * Project event recording the workgroup of a project issue. WorkgroupId is nullable, so the event
 * may carry no workgroup, while the public constructor sets ProjectId and IssueId from its
 * arguments.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueWorkgroupChanged;

public class ProjectIssueWorkgroupChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Workgroup>? WorkgroupId { get; protected set; }

    protected ProjectIssueWorkgroupChangedV1()
    {
    }
    
    public ProjectIssueWorkgroupChangedV1(Id<Project> projectId, Id<Issue> issueId, Id<Workgroup>? workgroupId)
    {
        ProjectId = projectId;
        IssueId = issueId;
        WorkgroupId = workgroupId;
    }
}
