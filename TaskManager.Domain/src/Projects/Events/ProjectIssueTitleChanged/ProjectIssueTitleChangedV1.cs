/*
 * Project event recording the new title of one project issue, identified by project and issue ids.
 * The protected constructor leaves Title null and both ids at their defaults.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueTitleChanged;

public class ProjectIssueTitleChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }
    
    public string Title { get; protected set; }
    
    protected ProjectIssueTitleChangedV1()
    {
    }
    
    public ProjectIssueTitleChangedV1(Id<Project> projectId, Id<Issue> issueId, string title)
    {
        ProjectId = projectId;
        IssueId = issueId;
        Title = title;
    }
}
