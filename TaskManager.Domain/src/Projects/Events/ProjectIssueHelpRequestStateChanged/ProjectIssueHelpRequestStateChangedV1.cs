/*
 * Project event recording whether help is requested on a project issue. IsHelpRequested holds the
 * new flag, so turning it on and turning it off use this one event type.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueHelpRequestStateChanged;

public class ProjectIssueHelpRequestStateChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }
    
    public bool IsHelpRequested { get; protected set; }
    
    protected ProjectIssueHelpRequestStateChangedV1()
    {
    }
    
    public ProjectIssueHelpRequestStateChangedV1(Id<Project> projectId, Id<Issue> issueId, bool isHelpRequested)
    {
        ProjectId = projectId;
        IssueId = issueId;
        IsHelpRequested = isHelpRequested;
    }
}
