/*
 * Undoes an issue's delegation. Handle first cancels any pending assignee invitation, then reverts
 * the delegation itself. If the issue sits in a workgroup, it is detached and removed from that
 * workgroup's contexts. The issue is saved, moved to its next lifecycle stage and synchronized
 * with project data. The activity stream is saved, and list assignation is told about the revert
 * using the stage the move produced.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Application.Workgroups;
using TaskManager.Application.WorkgroupContexts;

namespace TaskManager.Application.Issues;

/// <summary>
/// Handles RevertDelegation commands through the issue delegation manager role.
/// </summary>
public class RevertDelegationHandler : IHandleCommand<RevertDelegation>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;
    private readonly IDetachIssueFromWorkgroupContextsService _detachIssueFromWorkgroupContextsService;

    public RevertDelegationHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IUserRolesRepository userRoles,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService,
        IDetachIssueFromWorkgroupContextsService detachIssueFromWorkgroupContextsService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _assigneeInvitations = assigneeInvitations;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
        _detachIssueFromWorkgroupContextsService = detachIssueFromWorkgroupContextsService;
    }

    public void Handle(RevertDelegation command)
    {
        var issue = _issues.GetById(command.Id);

        // A missing issue ends the command without saving anything.
        if (issue == null)
        {
            return;
        }

        // Throws when the editor has no collaborator record; the collaborator itself is not used
        // further.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        // Every change below is made through this role, so the domain objects can check the
        // editor's rights.
        var issueDelegationManager = _userRoles.GetIssueDelegationManager(command.EditorId, command.Id);
        var activityStream = _activityStreams.GetForIssue(command.Id);

        if (issue.PendingAssigneeInvitationId != null)
        {
            var assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            // The cancellation is logged before Revert, while the invitation still names its
            // designated acceptor.
            activityStream.AddAssigneeInvitationCancelled(command.EditorId, assigneeInvitation.DesignatedAcceptorUserId);
            assigneeInvitation.Revert(issueDelegationManager);
            issue.DetachAssigneeInvitation(issueDelegationManager, assigneeInvitation);
            // The invitation is saved here, inside the branch, because it only exists when one was
            // pending.
            _assigneeInvitations.Save(assigneeInvitation, command);
        }

        // A delegation cancellation is logged only when someone other than the requester holds the
        // issue. It is logged before RevertDelegation, so it records the assignee as it was before
        // the revert.
        if (issue.RequesterId != issue.AssigneeId)
        {
            activityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
        }
        issue.RevertDelegation(issueDelegationManager);
        // Detach must precede the context cleanup call; DetachWorkgroup clears WorkgroupId, so the
        // id is read before it.
        if (issue.WorkgroupId.HasValue)
        {
            var workgroupId = issue.WorkgroupId.Value;
            issue.DetachWorkgroup(issueDelegationManager);
            _detachIssueFromWorkgroupContextsService.DetachIssueFromAllWorkgroupContexts(issue.Id, workgroupId, command.EditorId, command);
        }
        _issues.Save(issue, command);
        // Runs after the save and returns the stage that is handed to DelegationReverted below.
        var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
        _projectIssueDataService.Synchronize(issue, command);
        _activityStreams.Save(activityStream, command);
        // Reads the clock again instead of reusing the time given to MoveToNextStage.
        _issueListsAssignationService.DelegationReverted(command.EditorId, issue, result.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
