/*
 * Obsolete command plus its handler for putting an issue on infinite delay. The handler first
 * unwinds conflicting states: the requester declines a waiting review while anyone else withdraws
 * it, a done issue is reopened, and a delegation is reverted when the editor is not the current
 * assignee. It then sets an infinite delay, saves the issue and the activity stream, and
 * synchronizes project issue data.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkIssueAsMaybe : Command
{
    public Id<User> EditorId { get; set; }
    public Id<Issue> IssueId { get; set; }

    [Obsolete("use SetIssueInfiniteDelay")]
    // serialization ctor
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public MarkIssueAsMaybe() { }
}

public class MarkIssueAsMaybeHandler : IHandleCommand<MarkIssueAsMaybe>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    public MarkIssueAsMaybeHandler(IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IUserRolesRepository userRoles,
        IIssueActivityStreamRepository activityStreams,
        [NotNull] ISynchronizeProjectIssueData projectIssueDataService
        )
    {
        _issues = issues;
        _collaborators = collaborators;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
    }

    public void Handle(MarkIssueAsMaybe command)
    {
        var issue = _issues.GetById(command.IssueId);
        var collaborator = _collaborators.GetByUserId(command.EditorId);

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));

        // All three roles are looked up for the editor up front; the assignee role is used below
        // even when the editor is the requester.
        var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);
        var manageCycleRole = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);
        var manageDelegationRole = _userRoles.GetIssueDelegationManager(command.EditorId, command.IssueId);
        var activityStream = _activityStreams.GetForIssue(command.IssueId);
        // Kept before any revert so the delegation-cancelled entry names the assignee the issue
        // had on arrival.
        var oldAssignee = issue.AssigneeId;
        if (issue.RequesterId == command.EditorId)
        {
            var requesterRole = _userRoles.GetIssueRequester(command.EditorId, command.IssueId);
            if (issue.State == IssueState.WaitingReview)
            {
                issue.DeclineReview(requesterRole);
                activityStream.AddReviewDeclined(requesterRole.UserId, issue.AssigneeId);
            }
        }
        else
        {
            if (issue.State == IssueState.WaitingReview)
            {
                issue.WithdrawReview(assignee);
                activityStream.AddReviewWithdrawn(assignee.UserId);
            }
        }

        // Checked after the review handling, so it sees the state as left by DeclineReview or
        // WithdrawReview.
        if (issue.State == IssueState.Done)
        {
            issue.Reopen(assignee);
            activityStream.AddIssueReopened(assignee.UserId);
        }

        // When the editor is not the issue's current assignee, the delegation is reverted and
        // logged with the original assignee.
        if (assignee.UserId != issue.AssigneeId)
        {
            issue.RevertDelegation(manageDelegationRole);
            activityStream.AddDelegationCancelled(command.EditorId, oldAssignee);
        }

        issue.SetDelay(assignee, manageCycleRole, new InfiniteDelay());

        // The issue is saved before the activity stream, and synchronization runs last on the
        // saved issue.
        _issues.Save(issue, command);

        _activityStreams.Save(activityStream, command);
        _projectIssueDataService.Synchronize(issue, command);
    }
}
