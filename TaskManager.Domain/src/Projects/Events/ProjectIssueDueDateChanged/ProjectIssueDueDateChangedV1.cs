/*
 * Project event recording a project issue's due date. Through the alias, DueDate uses the common
 * DateOnly type rather than System.DateOnly, and it is nullable, so an event may carry no date.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects.Events.ProjectIssueDueDateChanged;

public class ProjectIssueDueDateChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }
    
    public DateOnly? DueDate { get; protected set; }
    
    protected ProjectIssueDueDateChangedV1()
    {
    }
    
    public ProjectIssueDueDateChangedV1(Id<Project> projectId, Id<Issue> issueId, DateOnly? dueDate)
    {
        ProjectId = projectId;
        IssueId = issueId;
        DueDate = dueDate;
    }
}
