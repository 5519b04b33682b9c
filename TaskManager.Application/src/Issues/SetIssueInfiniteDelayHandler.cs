/*
 * Puts an issue on infinite delay for an editor, after first undoing the states that stand in the
 * way. If the editor is the requester, the handler cancels a pending assignee invitation and
 * declines a waiting review; otherwise it withdraws the editor's review. It then reopens a Done
 * issue and reverts a delegation when the editor is not the assignee, before it sets the delay.
 * The issue and the activity stream are saved, and the lifecycle stage, project data and list
 * assignations updated, only when the issue has mutating events.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueInfiniteDelayHandler : IHandleCommand<SetIssueInfiniteDelay>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public SetIssueInfiniteDelayHandler(IIssuesRepository issues,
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

    public void Handle(SetIssueInfiniteDelay command)
    {
        var issue = _issues.GetById(command.IssueId);

        // The collaborator lookup only guards the command; its result is not kept.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        // These are three role views of the same editor, as assignee, cycle manager and delegation
        // manager, and each domain call below receives one of them.
        var editor = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);
        var cycleUpdater = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);
        var delegationManager = _userRoles.GetIssueDelegationManager(command.EditorId, command.IssueId);
        var activityStream = _activityStreams.GetForIssue(command.IssueId) ;

        // Both values are taken before any domain call runs, so later steps use the original
        // requester and assignee. For example, requester A with assignee B gives hasBeenDelegated
        // true and keeps B as the assignee the editor was delegated from.
        var hasBeenDelegated = issue.RequesterId != issue.AssigneeId;
        var assigneeTheEditorBeenDelegatedFrom = issue.AssigneeId;

        // On this path the requester cancels a pending invitation and declines a waiting review;
        // on the other path the editor withdraws the review instead.
        if (issue.RequesterId == command.EditorId)
        {
            var authenticatedRequester = _userRoles.GetIssueRequester(command.EditorId, command.IssueId);

            if (issue.PendingAssigneeInvitationId.HasValue)
            {
                var pendingAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                // The cancellation entry is added before Revert and reads the designated acceptor
                // from the invitation. The invitation is saved right away, whether or not the
                // issue later has mutating events.
                activityStream.AddAssigneeInvitationCancelled(delegationManager.UserId, pendingAssigneeInvitation.DesignatedAcceptorUserId);
                pendingAssigneeInvitation.Revert(delegationManager);
                issue.DetachAssigneeInvitation(delegationManager, pendingAssigneeInvitation);
                _assigneeInvitations.Save(pendingAssigneeInvitation, command);
            }
            
            if (issue.State == IssueState.WaitingForReview)
            {
                issue.DeclineReview(authenticatedRequester);
                activityStream.AddReviewDeclined(authenticatedRequester.UserId, issue.AssigneeId);
            }
        }
        else
        {
            if (issue.State == IssueState.WaitingForReview)
            {
                issue.WithdrawReview(editor);
                activityStream.AddReviewWithdrawn(editor.UserId);
            }
        }

        if (issue.State == IssueState.Done)
        {
            issue.Reopen(editor);
            activityStream.AddIssueReopened(editor.UserId);
        }

        // This compares against the current AssigneeId. When the editor is not the assignee, the
        // delegation is reverted and a cancellation is recorded against the assignee captured at
        // the start.
        if (editor.UserId != issue.AssigneeId)
        {
            issue.RevertDelegation(delegationManager);
            activityStream.AddDelegationCancelled(command.EditorId, assigneeTheEditorBeenDelegatedFrom!);
        }

        issue.SetDelay(editor, cycleUpdater, new InfiniteDelay());

        // Activity entries added above are saved only when this condition holds. With no mutating
        // events, only an invitation that was already saved is persisted.
        if (issue.MutatingEvents.Any())
        {
            _issues.Save(issue, command);
   
            // This branch depends on the flag captured before any change, not on the issue's
            // current state.
            if (hasBeenDelegated)
            {
                activityStream.AddDelegationCancelled(command.EditorId, assigneeTheEditorBeenDelegatedFrom!);
            }

            _activityStreams.Save(activityStream, command);

            // The stage move runs after both saves, and its CurrentStage is passed to the list
            // assignation call below.
            var moveResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(
                                                                                    command,
                                                                                    command.EditorId,
                                                                                    issue,
                                                                                    ApplicationTime.UtcNow);

            _projectIssueDataService.Synchronize(issue, command);

            _issueListsAssignationService.InfiniteDelaySet(command.EditorId, issue, moveResult.CurrentStage, ApplicationTime.UtcNow, command);
        }
    }
}
