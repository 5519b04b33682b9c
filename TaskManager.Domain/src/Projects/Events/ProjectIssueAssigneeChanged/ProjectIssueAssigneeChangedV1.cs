/*
 * Project event recording the assignee set on one of the project's issues, keyed by project and
 * issue ids. The protected constructor leaves all three ids at their defaults.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueAssigneeChanged;

public class ProjectIssueAssigneeChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }
    
    public Id<User> AssigneeId { get; protected set; }

    protected ProjectIssueAssigneeChangedV1()
    {
    }
    
    public ProjectIssueAssigneeChangedV1(Id<Project> projectId, Id<Issue> issueId, Id<User> assigneeId)
    {
        ProjectId = projectId;
        IssueId = issueId;
        AssigneeId = assigneeId;
    }
}
