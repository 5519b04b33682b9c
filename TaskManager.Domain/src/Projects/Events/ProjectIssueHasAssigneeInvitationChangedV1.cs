/*
 * Records the assignee invitation flag of an issue in a project. It carries the flag's value as
 * passed to the constructor, not a toggle.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectIssueHasAssigneeInvitationChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public bool HasAssigneeInvitation { get; protected set; }

    protected ProjectIssueHasAssigneeInvitationChangedV1()
    {
    }

    public ProjectIssueHasAssigneeInvitationChangedV1(
        Id<Project> projectId,
        Id<Issue> issueId,
        bool hasAssigneeInvitation)
    {
        ProjectId = projectId;
        IssueId = issueId;
        HasAssigneeInvitation = hasAssigneeInvitation;
    }
}
