/*
 * Records that a user locked an issue with a ProjectIssueLock, and implements IIssueEvent and
 * IChangeRemoteIssueListAssignation.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueLocked;

public class IssueLockedV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<Users.User> LockedBy { get; protected set; }
    public ProjectIssueLock Lock { get; protected set; }

    public IssueLockedV1(Id<Issue> issueId, Id<Users.User> lockedBy, ProjectIssueLock @lock)
    {
        IssueId = issueId;
        LockedBy = lockedBy;
        Lock = @lock;
    }

    protected IssueLockedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
