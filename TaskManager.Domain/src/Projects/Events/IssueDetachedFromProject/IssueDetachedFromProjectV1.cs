/*
 * Event recording that an issue was detached from a project and which user did it. It carries only
 * ids, and the protected empty constructor leaves them unset for derived types or reflection.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.IssueDetachedFromProject;

public class IssueDetachedFromProjectV1: DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<User> EditorId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }

    public IssueDetachedFromProjectV1(Id<Project> projectId, Id<User> editorId, Id<Issue> issueId)
    {
        ProjectId = projectId;
        EditorId = editorId;
        IssueId = issueId;
    }
    
    protected IssueDetachedFromProjectV1()
    {
        
    }
}
