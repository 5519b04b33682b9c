/*
 * Project event recording the pending assignee of a project issue. Unlike the assignee event,
 * PendingAssigneeId is nullable, so the event may carry null in place of a user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssuePendingAssigneeChanged;

public class ProjectIssuePendingAssigneeChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }
    
    public Id<User>? PendingAssigneeId { get; protected set; }
    
    protected ProjectIssuePendingAssigneeChangedV1()
    {
    }
    
    public ProjectIssuePendingAssigneeChangedV1(Id<Project> projectId, Id<Issue> issueId, Id<User>? pendingAssigneeId)
    {
        ProjectId = projectId;
        IssueId = issueId;
        PendingAssigneeId = pendingAssigneeId;
    }
}
