/*
 * Project event recording the requester of one project issue, keyed by project and issue ids. The
 * public constructor sets all three values, and the protected one leaves them at their defaults.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events.ProjectIssueRequesterChanged;

public class ProjectIssueRequesterChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }
    
    public Id<User> RequesterId { get; protected set; }
    
    protected ProjectIssueRequesterChangedV1()
    {
    }
    
    public ProjectIssueRequesterChangedV1(Id<Project> projectId, Id<Issue> issueId, Id<User> requesterId)
    {
        ProjectId = projectId;
        IssueId = issueId;
        RequesterId = requesterId;
    }
}
