/*
 * Postpones an issue until a given date. Handle first clears state that conflicts with a delay,
 * and what it clears depends on the editor's role. As requester, the editor cancels any pending
 * assignee invitation and reverts any delegation. As assignee, the editor withdraws a pending
 * review. A resolved issue is reopened. Then the delay is set together with the cycle manager, and
 * the usual save, stage move, project sync, activity save and list notification follow.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueActivities;

namespace TaskManager.Application.Issues;

/// <summary>
/// Handles SetIssueDelayDate commands, acting as requester or assignee depending on who the editor
/// is.
/// </summary>
public class SetIssueDelayDateHandler : IHandleCommand<SetIssueDelayDate>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public SetIssueDelayDateHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IUserRolesRepository userRoles,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _assigneeInvitations = assigneeInvitations;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(SetIssueDelayDate command)
    {
        var issue = _issues.GetById(command.Id);
        // Throws when the editor has no collaborator record; the record itself is not kept.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");

        // Stays null when the editor is neither the issue's requester nor its assignee.
        ICanEditIssue? editor = null;
        var activityStream = _activityStreams.GetForIssue(command.Id);
        // Captured before RevertDelegation runs, so the cancellation entry logged afterwards names
        // the former assignee.
        var assigneeUserId = issue.AssigneeId;

        // Checked before the assignee branch, so an editor who is both requester and assignee goes
        // down the requester path only.
        if (issue.RequesterId == command.EditorId)
        {
            var requester = _userRoles.GetIssueRequester(command.EditorId, command.Id);
            editor = requester;

            if (issue.PendingAssigneeInvitationId != null)
            {
                var assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                activityStream.AddAssigneeInvitationCancelled(requester.UserId, assigneeInvitation.DesignatedAcceptorUserId);
                assigneeInvitation.Revert(requester);
                issue.DetachAssigneeInvitation(requester, assigneeInvitation);
                _assigneeInvitations.Save(assigneeInvitation, command);
            }

            // The delegation is reverted only when it actually exists, meaning the issue is held
            // by someone other than the requester.
            if (issue.AssigneeId != issue.RequesterId)
            {
                issue.RevertDelegation(requester);
                activityStream.AddDelegationCancelled(command.EditorId, assigneeUserId);
            }
        }
        else if (issue.AssigneeId == command.EditorId)
        {
            var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.Id);
            editor = assignee;

            // A review awaiting approval is withdrawn so the issue can be delayed.
            if (issue.State == IssueState.ReviewPending)
            {
                issue.WithdrawReview(assignee);
                activityStream.AddReviewWithdrawn(assignee.UserId);
            }
        }

        // The state is checked after the role-specific steps, which may already have changed it.
        if (issue.State == IssueState.Resolved)
        {
            issue.Reopen(editor);
            activityStream.AddIssueReopened(editor.UserId);
        }

        var manager = _userRoles.GetIssueCycleManager(command.EditorId, command.Id);
        // The requester or assignee role and the cycle manager role are both handed to the issue,
        // with the date wrapped as a time-based delay.
        issue.SetDelay(editor, manager, new TimeBasedDelay(command.DelayDate));
        _issues.Save(issue, command);
        // Runs after the save and returns the stage passed to DelayDateSet.
        var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
        _projectIssueDataService.Synchronize(issue, command);
        _activityStreams.Save(activityStream, command);
        _issueListsAssignationService.DelayDateSet(command.EditorId, issue, result.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
