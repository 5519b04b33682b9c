/*
 * Event recording that the project lock held on an assignation was swapped for a different one. It
 * names the assignation, the issue, the user who triggered the swap, and both locks. The
 * aggregate's handler makes CurrentLock the held lock and adds PreviousLock to the disposed set,
 * so a later unlock with the old lock is ignored rather than rejected.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueListAssignationLockReplacedV1 : DomainEvent
{
    public Id<IssueListsAssignation> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }
    
    public Id<User> ReplacedBy { get; protected set; }
    
    public ProjectIssueLock PreviousLock { get; protected set; }
    
    public ProjectIssueLock CurrentLock { get; protected set; }

    protected IssueListAssignationLockReplacedV1()
    {
    }

    public IssueListAssignationLockReplacedV1(Id<IssueListsAssignation> id, Id<Issue> issueId, Id<User> replacedBy,
        ProjectIssueLock previousLock, ProjectIssueLock currentLock)
    {
        Id = id;
        IssueId = issueId;
        ReplacedBy = replacedBy;
        PreviousLock = previousLock;
        CurrentLock = currentLock;
    }
}
