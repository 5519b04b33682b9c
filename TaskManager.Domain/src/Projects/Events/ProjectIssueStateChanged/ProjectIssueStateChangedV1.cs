/*
 * State-change event holding an IssueState, with no public constructor. ProjectIssueStateChangedV2
 * carries a ProjectIssueState instead.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueStateChanged;

public class ProjectIssueStateChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }
    
    public IssueState State { get; protected set; }

    protected ProjectIssueStateChangedV1()
    {
    }
}
