/*
 * Holds an issue's list-related values (assignee, state, delay, deletion flag, cycle, requester,
 * pending assignee invitation, lifecycle stage, management mode and project lock) as plain
 * settable properties. One object implements ten provider interfaces. Callers fill it in after the
 * empty constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Issues.Providers;
using IssueState = TaskManager.Domain.Issues.IssueState;

namespace TaskManager.Domain.IssueListsAssignations;

public class IssueListAssignationData :
    IProvideIssueListData,
    IProvideIssueAssignee,
    IProvideIssueState,
    IProvideIssueDelay,
    IProvideIssueDeleteInfo,
    IProvideCycleInfo,
    IProvideIssueRequester,
    IProvideIssueAssigneeInvitation,
    IProvideManagementMode,
    IProvideIssueLockInfo
{
    public IssueListAssignationData()
    {
    }

    public Id<User> AssigneeId { get; set; }
    public IssueState State { get; set; }
    public Delay Delay { get; set; }
    public bool IsDeleted { get; set; }
    public Id<Cycle>? CycleId { get; set; }
    public Id<User> RequesterId { get; set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; set; }
    public IssueLifecycleStage? Stage { get; set; }
    public ManagementMode ManagementMode { get; set; }
    public ProjectIssueLock? ProjectLock { get; set; }
    /// <summary>
    /// Computed from ProjectLock on each read rather than stored, so it stays in step whenever
    /// ProjectLock is set or cleared to null.
    /// </summary>
    public bool IsLocked => ProjectLock.HasValue;
}
