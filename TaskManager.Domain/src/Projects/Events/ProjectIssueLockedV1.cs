/*
 * Records a lock placed on an issue in a project, along with the ProjectIssueLock value and the
 * user who placed it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectIssueLockedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public ProjectIssueLock Lock { get; protected set; }
    public Id<User> LockedBy { get; protected set; }

    protected ProjectIssueLockedV1()
    {
    }

    /// <summary>
    /// lockedBy comes before issueLock here, unlike the property order, so positional calls must
    /// pass the user first.
    /// </summary>
    public ProjectIssueLockedV1(Id<Project> projectId, Id<Issue> issueId, Id<User> lockedBy, ProjectIssueLock issueLock)
    {
        ProjectId = projectId;
        IssueId = issueId;
        LockedBy = lockedBy;
        Lock = issueLock;
    }
}
