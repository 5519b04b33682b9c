/*
 * Takes the current assignee off an issue and returns it to an open, unassigned state, following a
 * path set by the editor's role. A requester also detaches an invitation that is no longer
 * pending, declines a review, or reopens a completed issue without a cycle. A workgroup member
 * only reverts the delegation. Both roles clear delays and reminders, and for a workgroup issue
 * that had no invitation they attach a fresh open one. Any other role gets only the acceptor
 * dismissal and the closing steps. The closing steps save the invitation and the issue, advance
 * the lifecycle stage, sync project data with the invitation's events, update list assignations
 * and save the activity stream.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing.Commands;
using IssueEntity = TaskManager.Domain.Issues.Issue;

namespace TaskManager.Application.Issues;

public class DismissAssigneeHandler : IHandleCommand<DismissAssignee>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    private readonly IssueListsAssignationService _issueListsAssignationService;

    public DismissAssigneeHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, IIssueAssigneeInvitationRepository assigneeInvitations,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IUserRolesRepository userRoles,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _assigneeInvitations = assigneeInvitations;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(DismissAssignee command)
    {
        IssueEntity issue = _issues.GetById(command.Id);

        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        var issueActivityStream = _activityStreams.GetForIssue(command.Id);

        IAmIssueCollaborator editor = _userRoles.GetIssueCollaborator(command.EditorId, command.Id);

        // Captured before the acceptor is dismissed, so the cancellation entry can still name the
        // user who was removed.
        Id<TaskManager.Domain.Users.User>? pendingAssigneeInvitationDesignatedAcceptorUserId = null;
        IssueAssigneeInvitation? pendingAssigneeInvitation = null;
        // Any pending invitation loses its designated acceptor first, when it has one; an open
        // invitation without an acceptor is left as it is.
        if (issue.PendingAssigneeInvitationId != null)
        {
            pendingAssigneeInvitation =
                _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

            pendingAssigneeInvitationDesignatedAcceptorUserId = pendingAssigneeInvitation.DesignatedAcceptorUserId;

            if (pendingAssigneeInvitationDesignatedAcceptorUserId != null)
            {
                pendingAssigneeInvitation.DismissDesignatedAcceptor(Inviter.FromUser(command.EditorId), pendingAssigneeInvitationDesignatedAcceptorUserId.Value);
            }
        }

        if (editor is IAmIssueRequester requester)
        {
            // Only an invitation that is no longer pending is logged as cancelled and detached;
            // one that is still pending stays attached.
            if (pendingAssigneeInvitation != null && pendingAssigneeInvitation.IsPending == false)
            {
                issueActivityStream.AddAssigneeInvitationCancelled(command.EditorId, pendingAssigneeInvitationDesignatedAcceptorUserId);
                issue.DetachAssigneeInvitation(requester, pendingAssigneeInvitation);
            }

            // Checked after the invitation step, against the issue's current
            // PendingAssigneeInvitationId; while an invitation is attached, the delegation is not
            // reverted.
            if (issue.RequesterId != issue.AssigneeId && issue.PendingAssigneeInvitationId == null)
            {
                issueActivityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                issue.RevertDelegation(requester);
            }

            // Reviewable leads to DeclineReview and Completed without a cycle leads to Reopen;
            // every other state, including a completed issue with a cycle, is left as it is.
            switch (issue.State)
            {
                case IssueState.Reviewable:
                    issue.DeclineReview(requester);
                    issueActivityStream.AddReviewDeclined(requester.UserId, issue.AssigneeId);
                    break;
                case IssueState.Completed when !issue.HasCycle:
                    issue.Reopen(requester);
                    issueActivityStream.AddIssueReopened(command.EditorId);
                    break;
            }

            if (issue.HasDelay)
            {
                issue.RemoveDelay(requester);
            }

            if (issue.HasAnyReminder)
            {
                issue.RemoveAllReminders(requester);
            }

            // pendingAssigneeInvitation is null here only when the issue had no invitation id at
            // the start, so an existing invitation is never replaced; the requester becomes the
            // inviter.
            if (issue.WorkgroupId.HasValue && pendingAssigneeInvitation == null)
            {
                pendingAssigneeInvitation =
                    IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(command.NewIssueAssigneeInvitationId,
                        issue.Id, issue.RequesterId);

                issue.AttachAssigneeInvitation(requester, pendingAssigneeInvitation);
            }
        }
        else
        if (editor is IAmIssueWorkgroupMember workgroupMember)
        {
            if (issue.RequesterId != issue.AssigneeId && issue.PendingAssigneeInvitationId == null)
            {
                issueActivityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                issue.RevertDelegation(workgroupMember);
            }

            if (issue.HasDelay)
            {
                issue.RemoveDelay(workgroupMember);
            }

            if (issue.HasAnyReminder)
            {
                issue.RemoveAllReminders(workgroupMember);
            }

            if (issue.WorkgroupId.HasValue &&
                pendingAssigneeInvitation == null)
            {
                pendingAssigneeInvitation =
                    IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(command.NewIssueAssigneeInvitationId,
                        issue.Id, workgroupMember.UserId);

                issue.AttachAssigneeInvitation(workgroupMember, pendingAssigneeInvitation);
            }
        }

        // This is either the loaded invitation, possibly changed by DismissDesignatedAcceptor, or
        // the one just created.
        if (pendingAssigneeInvitation is not null)
        {
            _assigneeInvitations.Save(pendingAssigneeInvitation, command);
        }

        _issues.Save(issue, command);
        // Runs after the issue is saved; the resulting CurrentStage is passed to
        // AssigneeDismissed.
        IMoveToNextStageResult moveToNextStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

        // The invitation's MutatingEvents go along with the issue; null is passed when there is no
        // invitation.
        _projectIssueDataService.Synchronize(issue, pendingAssigneeInvitation?.MutatingEvents, command);

        _issueListsAssignationService.AssigneeDismissed(command.EditorId, issue, moveToNextStageResult.CurrentStage, ApplicationTime.UtcNow, command);

        // Saved last, after every activity entry above has been added.
        _activityStreams.Save(issueActivityStream, command);
    }
}
