/*
 * Handles both the obsolete MarkIssueAsActive and MoveIssueToAnytime through one private routine;
 * the two differ only in where the time comes from. For a requester, the routine cancels a pending
 * assignee invitation, declines a waiting review and reverts a delegation to another assignee. For
 * any editor, it then withdraws a review that is still waiting. The issue is marked active and
 * saved, and the lifecycle is moved to anytime but saved only if it changed. The activity stream,
 * project data and list assignations are then updated in that order.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueActivities;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MoveIssueToAnytimeHandler :
    IHandleCommand<MarkIssueAsActive>,
    IHandleCommand<MoveIssueToAnytime>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public MoveIssueToAnytimeHandler(IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IIssueLifecyclesRepository issueLifecycles,
        IUserRolesRepository userRoles,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IProvideIssueLifecycle issueLifecycleProvider,
        IIssueActivityStreamRepository activityStreams,
        IHandleUserLocalTime userTimeService,
        [NotNull] ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _issueLifecycles = issueLifecycles;
        _userRoles = userRoles;
        _assigneeInvitations = assigneeInvitations;
        _issueLifecycleProvider = issueLifecycleProvider;
        _activityStreams = activityStreams;
        _userTimeService = userTimeService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(MarkIssueAsActive command)
    {
        // A missing MarkedAt on the old command falls back to the current application time.
        var now = command.MarkedAt ?? ApplicationTime.UtcNow;
        Handle(command.EditorId, command.IssueId, now, command);
    }

    public void Handle(MoveIssueToAnytime command)
    {
        var now = command.MarkedAt;
        Handle(command.EditorId, command.IssueId, now, command);
    }

    private void Handle(Id<Domain.Users.User> editorId, Id<Issue> issueId, DateTime now, ICommand command)
    {
        var issue = _issues.GetById(issueId);
        var collaborator = _collaborators.GetByUserId(editorId);

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));

        var assigneeRole = _userRoles.GetIssueAssignee(editorId, issueId);
        // Starts as the assignee role and is switched to the requester role when the editor is the
        // requester; MarkAsActive uses whichever role was chosen.
        ICanEditIssue editingRole = assigneeRole;
        var activityStream = _activityStreams.GetForIssue(issueId);
        if (issue.RequesterId == editorId)
        {
            var requesterRole = _userRoles.GetIssueRequester(editorId, issueId);
            editingRole = requesterRole;
            if (issue.PendingAssigneeInvitationId.HasValue)
            {
                var assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                activityStream.AddAssigneeInvitationCancelled(requesterRole.UserId, assigneeInvitation.DesignatedAcceptorUserId);
                assigneeInvitation.Revert(requesterRole);
                issue.DetachAssigneeInvitation(requesterRole, assigneeInvitation);
                // The invitation is stored apart from the issue, so its reverted state needs its
                // own save.
                _assigneeInvitations.Save(assigneeInvitation, command);
            }

            if (issue.State == IssueState.WaitingReview)
            {
                issue.DeclineReview(requesterRole);
                activityStream.AddReviewDeclined(requesterRole.UserId, issue.AssigneeId);
            }

            // Runs after the invitation and review steps, using the assignee the issue has at this
            // point.
            if (issue.AssigneeId != issue.RequesterId)
            {
                activityStream.AddDelegationCancelled(editorId, issue.AssigneeId);
                issue.RevertDelegation(requesterRole);
            }
        }

        // Reached for every editor; for a requester it fires only if the review is still waiting
        // after DeclineReview.
        if (issue.State == IssueState.WaitingReview)
        {
            issue.WithdrawReview(assigneeRole);
            activityStream.AddReviewWithdrawn(assigneeRole.UserId);
        }

        issue.MarkAsActive(editingRole);
        // The lifecycle provider below receives the issue already marked active and saved.
        _issues.Save(issue, command);

        var lifecycle = _issueLifecycleProvider.ProvideFor(editorId, issueId, issue);
        // MoveToAnytime reports whether the lifecycle changed; an unchanged lifecycle is not
        // saved, yet its stage is still passed to the list assignation service.
        if (lifecycle.MoveToAnytime(_userTimeService, editorId, issueId, issue, now))
        {
            _issueLifecycles.Save(lifecycle, command);
        }

        _activityStreams.Save(activityStream, command);

        _projectIssueDataService.Synchronize(issue, command);
        // Passes the lifecycle's stage after the move, together with the same time used for the
        // lifecycle.
        _issueListsAssignationService.MovedToAnytime(editorId, issue, lifecycle.Stage, now, command);
    }
}
