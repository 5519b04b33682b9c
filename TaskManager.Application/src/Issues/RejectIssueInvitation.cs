/*
 * Lets an editor reject an assignee invitation and carries the effects over to the issue. The
 * invitation is checked for existence and for the editor's right to reject. It is then rejected
 * through a small adapter around the editor's collaborator, logged in the issue's activity stream,
 * and saved. If the issue still exists, its lifecycle moves to the next stage, project issue data
 * is synchronized with the invitation's events, and the lists assignation is told of the rejection
 * along with the resulting stage.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using EventSourcing.Commands;
using Domain.Users;
using Domain.Issues.AssigneeInvitations;
using Domain.Issues.AssigneeInvitations.Permissions;
using Domain.Issues.Providers;
using Domain.Collaborators;
using Issues;
using Activity = IssueActivities;
using Projects;
using IssueListsAssignations;

public class RejectIssueInvitation : Command
{
    public Id<IssueAssigneeInvitation> InvitationId { get; set; }

    public Id<User> EditorId { get; set; }
}

public class RejectIssueInvitationHandler : IHandleCommand<RejectIssueInvitation>
{
    private readonly Collaborators.ICollaboratorsRepository _collaboratorsRepository;
    private readonly IIssueAssigneeInvitationRepository _invitations;
    private readonly IssueActivities.IIssueActivityStreamRepository _activityStreams;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssuesRepository _issues;
    private readonly Projects.ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignationService;

    public RejectIssueInvitationHandler(
        Collaborators.ICollaboratorsRepository collaboratorsRepository,
        IIssueAssigneeInvitationRepository invitations,
        IssueActivities.IIssueActivityStreamRepository activityStreams,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        Issues.IIssuesRepository issues,
        Projects.ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignationService)
    {
        _collaboratorsRepository = collaboratorsRepository;
        _invitations = invitations;
        _activityStreams = activityStreams;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _issues = issues;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(RejectIssueInvitation command)
    {
        var invitation = _invitations.GetById(command.InvitationId);

        // A missing invitation, or an editor who may not reject it, ends the handling quietly with
        // nothing saved.
        if (invitation == null || !invitation.CanReject(command.EditorId))
        {
            return;
        }

        var collaborator = _collaboratorsRepository.GetByUserId(
            command.EditorId);
        // The domain takes an ICanRejectAssigneeInvitation, so the collaborator is wrapped to
        // expose only its user id.
        var rejecter = new AssigneeInvitationRejecter(collaborator);
        invitation.Reject(rejecter);

        var issueActivityStream = _activityStreams.GetForIssue(invitation.IssueId);
        issueActivityStream.AddAssigneeInvitationRejected(collaborator.UserId);

        // Invitation and stream are saved before the issue is looked up, so the rejection is
        // stored even when the issue no longer exists.
        this._invitations.Save(invitation, command);
        this._activityStreams.Save(issueActivityStream, command);

        var issue = this._issues.GetById(invitation.IssueId);
        if (issue != null)
        {
            // The result's CurrentStage feeds IssueRejected below, so this step has to run first.
            var moveToNextStageResult = this._moveIssueToNextLifecyclesStageService.MoveToNextStage(
                command,
                collaborator.UserId,
                issue,
                ApplicationTime.UtcNow);

            this._projectIssueDataService.Synchronize(issue, invitation.MutatingEvents, command);

            this._issueListsAssignationService.IssueRejected(
                command.EditorId,
                issue,
                moveToNextStageResult.CurrentStage,
                ApplicationTime.UtcNow,
                command);
        }
    }

    /// <summary>
    /// Exposes only the collaborator's user id to the domain; its constructor throws on a null
    /// collaborator, which covers the repository lookup in Handle.
    /// </summary>
    private class AssigneeInvitationRejecter : ICanRejectAssigneeInvitation
    {
        public AssigneeInvitationRejecter(Collaborator collaborator)
        {
            Assert.ArgumentNotNull(collaborator, nameof(collaborator));

            UserId = collaborator.UserId;
        }

        public Id<User> UserId { get; }
    }
}
