/*
 * Project event recording a project issue's state as a ProjectIssueState, where V1 used
 * IssueState. It can be built fresh or from a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueStateChanged;

public class ProjectIssueStateChangedV2 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }
    
    public ProjectIssueState State { get; protected set; }

    protected ProjectIssueStateChangedV2()
    {
    }

    public ProjectIssueStateChangedV2(Id<Project> projectId, Id<Issue> issueId, ProjectIssueState state)
    {
        ProjectId = projectId;
        IssueId = issueId;
        State = state;
    }
    
    /// <summary>
    /// CloneCommonProperties runs before the three properties are assigned, so the values passed
    /// here are assigned last.
    /// </summary>
    public ProjectIssueStateChangedV2(Id<Project> projectId, Id<Issue> issueId, ProjectIssueState state, IDomainEvent sourceEvent)
    {
        CloneCommonProperties(sourceEvent);
        
        ProjectId = projectId;
        IssueId = issueId;
        State = state;
    }
}
