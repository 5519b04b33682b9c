/*
 * Records a lock removed from an issue in a project, along with the ProjectIssueLock value and the
 * user who removed it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectIssueUnlockedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public ProjectIssueLock Lock { get; protected set; }
    public Id<User> UnlockedBy { get; protected set; }

    protected ProjectIssueUnlockedV1()
    {
    }

    /// <summary>
    /// unlockedBy comes before issueLock, unlike the property order, so positional calls must pass
    /// the user first.
    /// </summary>
    public ProjectIssueUnlockedV1(Id<Project> projectId, Id<Issue> issueId, Id<User> unlockedBy, ProjectIssueLock issueLock)
    {
        ProjectId = projectId;
        IssueId = issueId;
        UnlockedBy = unlockedBy;
        Lock = issueLock;
    }
}
